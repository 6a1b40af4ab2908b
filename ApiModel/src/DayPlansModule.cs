/*
 * Editable API module holding day plan entries. It is fetched with "get_dayplans" and read from
 * "dayplans", and it has no put command. DayPlanChecker reads its Enabled flag and Objects, and
 * re-checks when it is updated.
 */
using Newtonsoft.Json;
using ApiModel;
using System.Collections.Generic;

namespace ApiModel {
    public class DayPlansModule : ApiEditbleModuleModel<DayPlanSchedule> {
        public override string ApiCommandGet {
            get {
                return "get_dayplans";
            }
        }

        public override string ApiCommandPut {
            get {
                return null;
            }
        }

        public override string ApiResponseName {
            get {
                return "dayplans";
            }
        }

        [JsonProperty(PropertyName = "dayplans")]
        public override List<DayPlanSchedule> Objects { get; set; }
    }
}
