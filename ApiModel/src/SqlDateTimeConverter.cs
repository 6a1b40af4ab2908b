/*
 * Json.NET converter that writes and parses dates in one fixed text format.
 */
using Newtonsoft.Json.Converters;

namespace ApiModel
{
    public class SqlDateTimeConverter : IsoDateTimeConverter
    {
        public SqlDateTimeConverter()
        {
            // 24-hour clock; fractional seconds and time zone are not written.
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        }
    }
}
