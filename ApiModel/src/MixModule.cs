/*
 * Server module for mix channels, fetched with "get_mixs" and sent with "put_mixs"; the list goes
 * under the "channels" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public class MixModule : ApiDataListModule<MixChannel>
    {
        public override string ApiCommandGet => "get_mixs";
        public override string ApiCommandPut => "put_mixs";

        public override string ApiResponseName => "mix";

        [JsonProperty(PropertyName = "channels")]
        public override List<MixChannel> Objects { get; set; }
    }
}
