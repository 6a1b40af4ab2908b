/*
 * Day plan entry held in public fields: start and end as "HH:MM", a weekday number that
 * DayPlanChecker treats as 0 for Monday through 6 for Sunday, and the id of the channel to play.
 */
using Newtonsoft.Json;
using SQLite;

namespace ApiModel {
    public class DayPlanSchedule : ApiEditbleModel {

        [JsonProperty(PropertyName = "start_time")]
        public string StartTime;

        [JsonProperty(PropertyName = "end_time")]
        public string EndTime;

        [JsonProperty(PropertyName = "day_of_week")]
        public int DayOfWeek;

        [JsonProperty(PropertyName = "channel")]
        public string ChannelId;

        /// <summary>
        /// Used in DayPlanChecker log lines.
        /// </summary>
        public override string ToString() {
            return $"#{Id} DoW: {DayOfWeek}, {StartTime}-{EndTime} : {ChannelId}";
        }

    }
}
