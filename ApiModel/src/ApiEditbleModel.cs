/*
 * Base shape for records exchanged as JSON: an id plus changed, deleted and created flags read
 * through BoolConverter. Two instances count as equal when their Id strings match.
 */
using Newtonsoft.Json;

namespace ApiModel
{
	public class ApiEditbleModel
	{
		[JsonProperty(PropertyName = "id")]
		public virtual string Id { get; set; }
		[JsonProperty(PropertyName = "changed"), JsonConverter(typeof(BoolConverter))]
		public virtual bool Changed { get; set; }
		[JsonProperty(PropertyName = "deleted"), JsonConverter(typeof(BoolConverter))]
		public virtual bool Deleted { get; set; }
		[JsonProperty(PropertyName = "created"), JsonConverter(typeof(BoolConverter))]
		public virtual bool Created { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			ApiEditbleModel model = obj as ApiEditbleModel;

			if (model == null)
				return false;

			// Two null Ids compare as 0, so they count as equal.
			return (string.Compare (this.Id, model.Id) == 0);
		}
	}
}
