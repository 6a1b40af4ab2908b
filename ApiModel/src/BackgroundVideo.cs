/*
 * Shape of a background video entry read from JSON. Its keys match the property names except Img,
 * which maps to ImageURL. Size stays a string.
 */
using Newtonsoft.Json;

namespace ApiModel {
    public class BackgroundVideo {

        [JsonProperty(PropertyName = "Id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "Img")]
        public string ImageURL { get; set; }

        [JsonProperty(PropertyName = "Size")]
        public string Size { get; set; }
    }
}
