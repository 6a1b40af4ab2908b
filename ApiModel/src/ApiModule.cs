/*
 * Root of every server module: a version number, plus command and response names that are kept out
 * of JSON. Default sets the version to -1. GetApiPutJson returns an empty object, or null when the
 * module has no put command.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public abstract class ApiModule
    {
        [ApiIgnoreField]
        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonIgnore]
        public abstract string ApiCommandGet { get; }
        [JsonIgnore]
        public abstract string ApiCommandPut { get; }
        [JsonIgnore]
        public abstract string ApiResponseName { get; }

        public virtual void Default()
        {            
            Version = -1;
        }        

        public virtual JObject GetApiPutJson()
        {
            if (ApiCommandPut == null)
                return null;

            return new JObject();
        }
    }
}
