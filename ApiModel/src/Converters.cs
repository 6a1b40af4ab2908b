/*
 * JSON converters for the model classes. BoolConverter writes booleans as the strings "1" and "0".
 * The two date converters set the ISO converter's format to a date only and to hours and minutes
 * only.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ApiModel
{
    /// <summary>
    /// Marker attribute with no members; it only tags properties.
    /// </summary>
    class ApiIgnoreFieldAttribute : Attribute
    {
    }

    public class BoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes a string, so true becomes "1" in quotes, not a number.
            writer.WriteValue((bool)value ? "1" : "0");
        }

        public override object ReadJson(JsonReader reader, Type objectType,
                                         object existingValue, JsonSerializer serializer)
        {
           // Because of ToString, both the string "1" and the number 1 read as true; any other
           // value reads as false.
           return reader.Value.ToString() == "1";
        }

        public override bool CanConvert(Type objectType)
        {
           return objectType == typeof(bool);
        }
    }

    public class SqlDateConverter : IsoDateTimeConverter
    {
        public SqlDateConverter() { DateTimeFormat = "yyyy-MM-dd"; }
    }

    public class SqlTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Only hours and minutes are written, so the date part of the DateTime is lost.
        /// </summary>
        public SqlTimeConverter() { DateTimeFormat = "HH:mm"; }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            base.WriteJson(writer, value, serializer);
        }
    }
}
