using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using SQLiteNetExtensions;

namespace ApiModel
{
    public class Advert : ApiEditbleModel
    {
        [JsonProperty(PropertyName = "enabled")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Enabled { get; set; } //[0,1]   Включает или выключает трансляцию рекламы.
        
        [JsonProperty(PropertyName = "rotation")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Rotation { get; set; } //[0,1]   если 0 - порядок случайный. если 1, то порядок роликов чередуется.

        [JsonProperty(PropertyName = "hidden")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Hidden { get; set; } //[0,1]   если 1, то рекламные ролики не отмечаются в плей-листе радиостанций как рекламные блоки вставки рекламы.
        
        [JsonProperty(PropertyName = "date_start")] //Дата и время начала Рекламной Кампании
        [JsonConverter(typeof(SqlDateConverter))]
        public DateTime DateStart { get; set; }

        [JsonProperty(PropertyName = "date_end")] //Дата и время окончания Рекламной кампании
        [JsonConverter(typeof(SqlDateConverter))]
        public DateTime DateEnd { get; set; }
        
        [JsonProperty(PropertyName = "time_start")]
        [JsonConverter(typeof(SqlTimeConverter))]
        public DateTime TimeStart { get; set; } //Время начала трансляции ежедневно

        [JsonProperty(PropertyName = "time_end")]
        [JsonConverter(typeof(SqlTimeConverter))]
        public DateTime TimeEnd { get; set; } //Время окончания трансляции ежедневно
        
        [JsonProperty(PropertyName = "interval")] //Интервал рекламной вставки в минутах
        public int Interval { get; set; }

        [JsonProperty(PropertyName = "rol")]
        public List<int> AdvertRolIds { get; set; } //id роликов, используемых в рекламной кампании

        [JsonProperty(PropertyName = "weekdays")]
        public HashSet<int> Weekdays { get; set; } //int 0..6
    }
}
