/*
 * Adds an info text, an enabled flag and a module-level changed flag to a list module whose items
 * are editable models. A put body is built only when the module itself is marked changed or at
 * least one item is changed, created or deleted; otherwise GetApiPutJson returns null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace ApiModel
{
    public abstract class ApiEditbleModuleModel<T> : ApiDataListModule<T>
    {
        [ApiIgnoreField]
        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        [JsonConverter(typeof(BoolConverter))]
        public virtual bool Enabled { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "changed")]
        [JsonConverter(typeof(BoolConverter))]
        public virtual bool Changed { get; set; }

        public override void Default()
        {
            base.Default();
            Info = "";
            Enabled = false;
            Changed = false;
        }

        public override JObject GetApiPutJson()
        {
            // Cast throws if T is not an ApiEditbleModel, so this class only suits editable item
            // types.
            if (Changed || Objects.Cast<ApiEditbleModel>().Where(o => o.Changed || o.Deleted || o.Created).Count() > 0)
                return base.GetApiPutJson();
            else return null;
        }
    }
}
