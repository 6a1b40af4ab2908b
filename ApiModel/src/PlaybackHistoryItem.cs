/*
 * Pairs a channel string with a track id as plain data.
 */
namespace ApiModel {
    public class PlaybackHistoryItem {

        public string channel { get; set; }

        public int trackId { get; set; }
    }
}
