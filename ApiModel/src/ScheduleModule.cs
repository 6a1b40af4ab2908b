/*
 * Editable server module for schedules, fetched with "get_schedules" and sent with
 * "put_schedules", with the list under the "schedules" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public class ScheduleModule : ApiEditbleModuleModel<Schedule>
    {
         public override string ApiCommandGet => "get_schedules";
         public override string ApiCommandPut => "put_schedules";

        public override string ApiResponseName => "schedules";

        [JsonProperty(PropertyName = "schedules")]
        public override List<Schedule> Objects { get; set; }

    }
}
