/*
 * Holds the advert settings together with the list of Advert campaigns, fetched with "get_adverts"
 * and sent with "put_adverts", with the list under the "adverts" key. Default first runs the base
 * resets, which leave an empty list, a disabled module and cleared flags, and then sets the volume
 * levels that AudioPlayer turns into playback volumes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public class AdvertModule : ApiEditbleModuleModel<Advert>
    {
        public override string ApiCommandGet => "get_adverts";
        public override string ApiCommandPut => "put_adverts";
        public override string ApiResponseName => "advert";

        [JsonProperty(PropertyName = "add_volume")]
        public int AddVolume { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "add_volume_max")]
        public int AddVolumeMax { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "first")]
        public int? FirstRolId { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "last")]
        public int? LastRolId { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "add_rol")]  //Available rols. Provider can add rols only from this list.
        public List<AdvertRol> AvailableRols { get; set; }

        [JsonProperty(PropertyName = "adverts")]
        public override List<Advert> Objects { get; set; }

        public override void Default()
        {
            base.Default();
            // With AddVolume 10 and AddVolumeMax 30, AudioPlayer gets an advert volume of (100 -
            // 20 * 1.5) / 100 = 0.7 and a maximum volume of (100 - 45) / 100 = 0.55.
            AddVolume = 10;
            AddVolumeMax = 30;
        }
    }
}
