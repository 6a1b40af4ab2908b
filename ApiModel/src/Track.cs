/*
 * Database row for a downloaded audio file, with its tags stored as cascading children; Delete
 * removes the row, its tags and the file together.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using System.IO;
using SQLiteNetExtensionsAsync.Extensions;

namespace ApiModel
{
	public class Track : BaseDbObject, IRol
	{
		[Column(name : "FileName")]
		public string LocalFileName { get; set; }

		public DateTime? LastPlayed { get; set; }

		public DateTime Downloaded { get; set; }

		[SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = (SQLiteNetExtensions.Attributes.CascadeOperation.CascadeRead |
			SQLiteNetExtensions.Attributes.CascadeOperation.CascadeDelete |
			SQLiteNetExtensions.Attributes.CascadeOperation.CascadeInsert))]
		public List<TrackTag> TrackTags { get; set; }

		public Track()
		{
			TrackTags = new List<TrackTag> ();
		}

		public async Task<bool> Delete(Database db)
		{			
			Track track = await db.GetWithChildrenAsync<Track> (this.Id);
			// The row and the file are deleted in one transaction, so if File.Delete throws, the
			// row deletion is rolled back.
			await db.RunInTransactionAsync ((tran) => {
				tran.Delete (track, recursive : true);
				File.Delete (track.LocalFileName);
			});		
			// Returns whether the file is gone afterwards.
			return !File.Exists (track.LocalFileName);		
		}
	}
}
