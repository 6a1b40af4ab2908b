/*
 * Holds a channel category read from JSON: id, name, description, image URL, and its channels as
 * strings, which are kept in a public field rather than a property.
 */
using Newtonsoft.Json;

namespace ApiModel
{
    public class Category
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "img")]
        public string ImageURL { get; set; }

        [JsonProperty(PropertyName = "channels")]
        public string[] Channels;
    }
}
