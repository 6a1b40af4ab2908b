/*
 * Named tag attached to a Track through TrackId, with its own auto-incremented key.
 */
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace ApiModel
{
	public class TrackTag : BaseDbObject
	{	

		[PrimaryKey, AutoIncrement]
		public override int Id {
			get ; set ;
		}

		[ForeignKey (typeof(Track))]
		public int TrackId { get; set; }

		[ManyToOne]
		public Track Track { get; set; }

		public string Name { get; set; }

		public override bool Equals (object obj)
		{
			TrackTag tag = obj as TrackTag;

			if (tag == null)
				return false;
			
			// Equality ignores Id: tags with the same TrackId and Name match, and GetHashCode
			// combines those same two fields.
			return (tag.TrackId == this.TrackId && tag.Name == this.Name);
		}

		public override int GetHashCode()
		{
			return TrackId.GetHashCode() * Name.GetHashCode();
		}
	}
}
