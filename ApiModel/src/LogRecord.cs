/*
 * A log entry that serves both as an SQLite row and as the JSON uploaded to the server. The
 * JsonProperty names set the upload field names, while Id and Sent are kept only in the database.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace ApiModel {
    public class LogRecord {

        [PrimaryKey, AutoIncrement, Unique, JsonIgnore]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "guid"), MaxLength(50), NotNull]
        public string Guid { get; set; }

        [MaxLength(50), NotNull, JsonProperty(PropertyName = "where")]
        public string Where { get; set; }

        [MaxLength(50), NotNull, JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }

        [MaxLength(200), NotNull, JsonProperty(PropertyName = "msg")]
        public string Message { get; set; }

        [NotNull, JsonProperty(PropertyName = "datetime"), JsonConverter(typeof(DateTimeToTimeStampConverter))]
        public DateTime Datetime { get; set; }

        [MaxLength(200), JsonProperty(PropertyName = "extended", NullValueHandling = NullValueHandling.Ignore)]
        public string ExtendedString { get; set; }

        [JsonIgnore]
        public bool Sent { get; set; }

        public LogRecord() {
            // Every new record gets a fresh GUID. Id is JsonIgnore, so the GUID is the only
            // identifier in the uploaded JSON.
            Guid = System.Guid.NewGuid().ToString();
        }
    }
}
