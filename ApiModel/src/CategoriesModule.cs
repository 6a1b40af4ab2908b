/*
 * API data module for categories. It is fetched with the "get_categories" command and read from
 * the "categories" response field, and it has no put command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ApiModel
{
    public class CategoriesModule : ApiDataListModule<Category>
    {
        public override string ApiCommandGet
        {
            get
            {
                return "get_categories";
            }
        }

        public override string ApiCommandPut
        {
            get
            {
                return null;
            }
        }

        public override string ApiResponseName
        {
            get
            {
                return "categories";
            }
        }

        /// <summary>
        /// This JSON name matches ApiResponseName.
        /// </summary>
        [JsonProperty(PropertyName = "categories")]
        public override List<Category> Objects { get; set; }
    }
}
