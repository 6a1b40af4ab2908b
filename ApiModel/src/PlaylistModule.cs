/*
 * Playlist fetched with the get_playlist command from the "playlist" response field; its
 * "channels" array fills the inherited Objects list of Channel items, and no put command is
 * defined.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ApiModel
{
	public class PlaylistModule : ApiDataListModule<Channel>
	{
		public override string ApiCommandGet {
			get
			{
				return "get_playlist";
			}
		}


		public override string ApiCommandPut {
			get
			{
				return null;
			}
		}


		public override string ApiResponseName {
			get
			{
				return "playlist";
			}
		}

		[JsonProperty(PropertyName = "channels")]
		public override List<Channel> Objects
		{
			get; set;
		}
	}
}
