/*
 * Collects named commands into one JSON object and posts it to the API endpoint as a single
 * request. It then parses the reply and turns a device-not-found error into
 * ApiExceptionResetActivation.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public class ApiRequest
    {
        /// <summary>
        /// Both endpoints are read from the application settings, with built-in defaults when a key
        /// is missing.
        /// </summary>
        public static string HTML_ADVERT_URL = ConfigurationManager.AppSettings["HtmlAdvertUrl"] ?? "https://lk.cyderex.example/htmladvert.php";
        public static string API_URL = ConfigurationManager.AppSettings["ApiUrl"] ?? "http://api.staging.cyderex.example/v2/";

        private JObject json;
        private string authUid;
       
        public ApiRequest(string authUid)
        {
            this.authUid = authUid;

            json = new JObject();
        }

        /// <summary>
        /// A null value is stored as an empty string, and a repeated name overwrites the earlier
        /// value.
        /// </summary>
        public void AddCommand(String cmdName, object obj)
        {
            if (obj == null)
            {
                obj = "";
            }

            json[cmdName] = JToken.FromObject(obj);
        }

        public void AddJsonObject(JObject jt)
        {
            // Copies top-level properties, replacing keys that are already present.
            foreach (var d in jt)
            {
                json[d.Key] = d.Value;
            }
        }

        public void AddJsonObject(string property, JObject jt)
        {
            json[property] = jt;
        }

        public async Task<JObject> makeRequestAsync()
        {
            var resp = await new ApiHttpClient(authUid) { Url = API_URL }.postAsync(json.ToString());

            JObject answer = JObject.Parse(resp);

            // Only an error text equal to this exact string is converted; other errors are
            // returned inside the answer.
            if (answer.Property("error") != null && answer.Property("error").Value.ToString() == "Device not found")
            {
                throw new ApiExceptionResetActivation();
            }

            return answer;
        }
    }
}
