/*
 * Write-only Json.NET converter that serializes objects for sending to the API. A deleted editable
 * model is cut down to its id and a deleted flag. Any other object is written in full, minus
 * properties marked ApiIgnoreField. CanRead is false, so the serializer does not call ReadJson.
 */
using ApiModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ApiModel {
    public class ApiModelPutJsonConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // Takes every type, so it applies to anything it is attached to.
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override bool CanRead {
            get {
                return false;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {

            // The passed serializer is not used to build this JObject.
            JObject resJson = JObject.FromObject(value);
            if (value is ApiEditbleModel && (value as ApiEditbleModel).Deleted) {
                ApiEditbleModel val = value as ApiEditbleModel;
                resJson = new JObject();
                resJson.Add("id", val.Id);
                // "deleted" is written as the string "1", not as a boolean.
                resJson.Add("deleted", "1");
                resJson.WriteTo(writer);
                return;
            }

            var propsToRemove = value.GetType().GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(ApiIgnoreFieldAttribute)));
            foreach (PropertyInfo pi in propsToRemove) {
                // Removal goes by JSON name: the JsonProperty name if the attribute is present,
                // otherwise the CLR property name.
                if (pi.IsDefined(typeof(JsonPropertyAttribute))) {
                    JsonPropertyAttribute jpa = (JsonPropertyAttribute)pi.GetCustomAttribute(typeof(JsonPropertyAttribute));
                    resJson.Remove(jpa.PropertyName);
                } else {
                    resJson.Remove(pi.Name);
                }
            }
            resJson.WriteTo(writer);
        }

    }
}
