/*
 * Defines a log sink whose helper methods all pass through the abstract AddLog, each with one of
 * the tag constants. Storage is left to subclasses, along with Init, JsonToSend and
 * ConfirmSendLog.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public abstract class Logs
    {
        public const string TAG_ERROR = "error";
        public const string TAG_EXCEPTION = "UncaughtException";
        public const string TAG_WARNING = "warning";
        public const string TAG_INFO = "info";
        public const string TAG_DEBUG = "debug";

        public string AppVersion { get; set; }
        public abstract Task Init(ApplicationContext ctx);

        public void Add(string tag, string w, string text)
        {
            AddLog(tag, w, text, null);
        }

        public abstract void AddLog(string tag, string w, string text, object extended = null);

        public void Add(string tag, string w, string text, object extended)
        {
            AddLog(tag, w, text, extended);
        }

        public void Info(string w, string text, object extended)
        {
            AddLog(Logs.TAG_INFO, w, text, extended);
        }

        public void Info(string w, string text)
        {
            
            AddLog(Logs.TAG_INFO, w, text, null);
        }

        /// <summary>
        /// Uses the runtime type name of o as the source and logs only the exception message,
        /// without the stack trace.
        /// </summary>
        public void Error(Object o, Exception e)
        {
            AddLog(Logs.TAG_ERROR, o.GetType().Name, e.Message, null);
        }

        public void Error(string w, string text)
        {
            AddLog(Logs.TAG_ERROR, w, text, null);
        }

        public void Error(string w, Exception e)
        {
            // Joins the GetAllMessages text and the stack trace, with a newline between them.
            AddLog(Logs.TAG_ERROR, w, String.Format("{0} \n {1}", e.GetAllMessages(), e.StackTrace), null);
        }

        public void Debug(string w, string text)
        {
            AddLog(Logs.TAG_DEBUG, w, text, null);
        }

        public void Exception(string text)
        {
            // The source is fixed, so the caller passes the whole trace as the text.
            AddLog(Logs.TAG_EXCEPTION, "StackTrace", text, null);
        }

        public abstract Task<JObject> JsonToSend();
        public abstract void ConfirmSendLog();
    }
}
