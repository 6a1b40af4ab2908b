using SQLite.Net.Attributes;

namespace ApiModel {
    public class BaseDbObject {
        [PrimaryKey, Unique]
        public virtual int Id { get; set; }
    }
}
