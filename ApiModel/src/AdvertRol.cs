/*
 * Describes one advert clip: its id, a text description, the URL it is fetched from, a duration,
 * and the local file name it is stored under. It is a database object and implements the
 * downloadable and rol interfaces.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using SQLiteNetExtensions;
using Newtonsoft.Json;

namespace ApiModel
{
    public class AdvertRol : BaseDbObject, IDownloadble, IRol
    {
        /// <summary>
        /// Overrides Id only to attach the "id" JSON name; the value is still kept in the base
        /// property.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public override int Id { get => base.Id; set => base.Id = value; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "duration")]
        public int Duration { get; set; }
        [JsonProperty(PropertyName = "localFilename")]
        public string LocalFileName { get; set; }
    }
}
