using SQLite.Net.Attributes;

namespace ApiModel {
    public class ViewedHtmlAdvert : BaseDbObject {
    }
}
