/*
 * isEmpty is true when the JObject has no properties.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace ApiModel
{
    public static class JObjectExtension
    {
        public static bool isEmpty(this JObject value)
        {
            return value.Properties().Count() == 0;
        }
    }
}
