/*
 * Json.NET converter that maps DateTime to and from Unix milliseconds since 1970 UTC.
 */
using Newtonsoft.Json;
using System;

namespace ApiModel {
    public class DateTimeToTimeStampConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // Expects the token value as a string; a numeric token makes the cast throw. For
            // example, "1000" gives 1970-01-01 00:00:01 UTC.
            long dateTime = long.Parse((string)reader.Value);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dateTime);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // A null value is written as 0.
            if (value != null)
                writer.WriteValue(((DateTime)value).toTimeStamp());
            else
                writer.WriteValue(0);
        }
    }
}
