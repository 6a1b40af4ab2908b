/*
 * Holds a single advert roll id as plain data.
 */
namespace ApiModel {
    public class AdvertHistoryItem {

        public int advertRolId { get; set; }
    }
}
