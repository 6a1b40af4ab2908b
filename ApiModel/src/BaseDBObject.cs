/*
 * Base for SQLite tables keyed by an integer Id primary key.
 */
using SQLite;

namespace ApiModel {
    public class BaseDbObject {
        [PrimaryKey, Unique]
        public virtual int Id { get; set; }
    }
}
