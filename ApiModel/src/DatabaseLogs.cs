/*
 * Stores log entries as LogRecord rows and hands the unsent ones to the log upload. JsonToSend
 * must run before ConfirmSendLog: it keeps the rows it returned in toSend, and ConfirmSendLog
 * marks exactly those rows as sent. Rows added in between stay unsent for the next upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    /* Логи в таблице LogRecord базы данных */
    public class DatabaseLogs : Logs
    {
        private ApplicationContext context;
        private List<LogRecord> toSend = new List<LogRecord>();

        public override Task Init(ApplicationContext ctx)
        {
            context = ctx;
            return Task.CompletedTask;
        }

        public override void AddLog(string tag, string w, string text, object extended = null)
        {
            // Debug entries are dropped unless ConfigModule.DebugLog is on. This reads the module
            // registry, so the registry must be registered before the first debug entry.
            if (tag == TAG_DEBUG && !context.Get<ApiModulesRegistry>().Module<ConfigModule>().DebugLog)
                return;

            context.Get<Database>().InsertAsync(new LogRecord
            {
                Tag = tag,
                Where = w,
                Message = text,
                Datetime = DateTime.Now,
                ExtendedString = extended == null ? null : JsonConvert.SerializeObject(extended)
            }).Wait();
        }

        public override async Task<JObject> JsonToSend()
        {
            toSend = await context.Get<Database>().Table<LogRecord>().Where(l => !l.Sent).ToListAsync();
            return new JObject
            {
                ["version"] = AppVersion,
                ["logs"] = JArray.FromObject(toSend)
            };
        }

        public override void ConfirmSendLog()
        {
            foreach (LogRecord record in toSend)
                record.Sent = true;
            context.Get<Database>().UpdateAllAsync(toSend).Wait();
        }
    }
}
