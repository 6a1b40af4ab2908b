/*
 * Base for modules that carry a list of objects and build the JSON body sent back to the server.
 * GetApiPutJson lets the base decide whether a put command exists and then serializes the whole
 * module through ApiModelPutJsonConverter. When the items are editable models, it replaces the
 * full list with only the changed, created or deleted items.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;

namespace ApiModel
{
    public abstract class ApiDataListModule<T> : ApiModule
    {
        [JsonProperty(PropertyName = "objects")]
        public virtual List<T> Objects { get; set; }

        public override void Default()
        {
            base.Default();
            Objects = new List<T>();
        }

        public override JObject GetApiPutJson()
        {
            var j = base.GetApiPutJson();
            // Null from the base means the module has no put command, so nothing is built.
            if (j == null) return null;

            // The empty object from the base is thrown away and replaced by the serialized module.
            j = JObject.Parse(JsonConvert.SerializeObject(this, new ApiModelPutJsonConverter()));
            
            if (typeof(T).IsSubclassOf(typeof(ApiEditbleModel)))
            {
                // The key is read from the Objects property of the runtime type, so a subclass
                // that renames it, such as "adverts", has the right key removed. First throws if
                // the property carries no JsonProperty attribute.
                var propAttribute = GetType().GetProperty("Objects").GetCustomAttributes(true).Where(a => a.GetType() == typeof (JsonPropertyAttribute)).First() as JsonPropertyAttribute;
                j.Remove(propAttribute.PropertyName);
                var changedObjects = Objects.Cast<ApiEditbleModel>().Where(o => o.Changed || o.Deleted || o.Created);
                var array = new JArray();
                foreach (var o in changedObjects) array.Add(JObject.Parse(JsonConvert.SerializeObject(o, new ApiModelPutJsonConverter())));
                // With no changed items the key is left out entirely instead of being sent as an
                // empty array.
                if (array.Count > 0)
                    j.Add(propAttribute.PropertyName, array);
            }

            if (j.isEmpty())
                return null;

            return j;
        }
    }
}
