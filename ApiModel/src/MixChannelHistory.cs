/*
 * SQLite row keeping a count for a unique channel id, tied to a quota channel id.
 */
using SQLite;

namespace ApiModel {
    public class MixChannelHistory {

        [Unique]
        public string ChannelId { get; set; }

        public string QuotaChannelId { get; set; }

        public int Count { get; set; }
    }
}
