/*
 * SQLite table holding only the Id primary key inherited from BaseDbObject.
 */
using SQLite;

namespace ApiModel {
    public class ViewedHtmlAdvert : BaseDbObject {
    }
}
