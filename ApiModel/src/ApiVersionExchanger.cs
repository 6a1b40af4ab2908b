/*
 * Exchange sends one request carrying each registered module's version, any module payloads to
 * upload, and pending logs, then applies the response. It stores the "wta" value in settings,
 * confirms the logs when the server acknowledges them, and saves any module object the server
 * returned. The module registry is walked twice: once to build the request and once to read the
 * reply. Settings must already hold a Guid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace ApiModel
{
    public class ApiVersionExchanger
    {
        const string CMD_VERSION = "version";
		const string CMD_PUT_LOGS = "put_logs";
		const string CMD_LOG_RESULT_OK = "put_logs_result";
		const string PROPERTY_WTA = "wta";

		private ApplicationContext context;

        public ApiVersionExchanger(ApplicationContext context)
        {
            this.context = context;
        }

        public async Task Exchange()
        {
            
            // Without a Guid, no request is built or sent.
            if (context.Get<AppSettings>().Guid == null)
            {
                throw new ApiException("Обмен данными недоступен без авторизации");
            }

            ApiRequest req = new ApiRequest(context.Get<AppSettings>().Guid);
            JObject version = new JObject();

            foreach (ApiModule module in context.Get<ApiModulesRegistry>().Modules())
            {
                version.Add(module.ApiResponseName, module.Version);

                // A put command is added only when the module names one and its payload is
                // non-null.
                if (module.ApiCommandPut!=null) {
                    var put = module.GetApiPutJson();
                    if (put != null) req.AddCommand(module.ApiCommandPut, put);
                    
                }
            }

            //добавляем версии и логи в запрос 
			Logs logs = context.Get<Logs> ();
				
			req.AddJsonObject (CMD_VERSION, version);
            req.AddJsonObject(CMD_PUT_LOGS, await logs.JsonToSend());

            JObject response = await req.makeRequestAsync();

            // Enumerating the "wta" property yields its value, which is cast to int; the settings
            // are saved right after.
            context.Get<AppSettings>().WorkTimeAvailable = response.Property(PROPERTY_WTA).Select(p => (int)p).FirstOrDefault();
            context.Get<AppSettings>().Save();
            /**
             * если пришёл положительный ответ на put_logs,
             * помечаем логи в БД как отправленные (удаляем)
             * */
            if (response.Property(CMD_LOG_RESULT_OK) != null && response.Property(CMD_LOG_RESULT_OK).Value.ToString().Equals("OK"))
            {
                logs.ConfirmSendLog();
            }

            foreach (ApiModule module in context.Get<ApiModulesRegistry>().Modules())
            {
                if (response.Property(module.ApiResponseName) != null)
                {
                    // The module's response property holds one JSON object, and FirstOrDefault
                    // takes it as the property value.
                    JObject file = (JObject) response.Property (module.ApiResponseName).FirstOrDefault ();
                    if (file != null) {

                        // Deserializing to the module's runtime type fills that subclass's own
                        // fields, not just those of ApiModule.
                        ApiModule downloadedModule = (ApiModule)file.ToObject (module.GetType ());

                        //сохраняем локально
                        context.Get<ApiModulesRegistry> ().SaveModule (downloadedModule);
                        logs.AddLog (Logs.TAG_INFO, "Api", String.Format("Updated : {0} : {1}", downloadedModule.ApiResponseName, downloadedModule.Version));
                    }
                }
            }
        }
    }
}
