/*
 * A message with a UTC time, a text, a support person name and an avatar. Id and the deleted,
 * changed and created flags are overridden only to add ApiIgnoreField, and the person and avatar
 * fields carry it too. As an editable model, a message is picked for the put body by those flags.
 */
using Newtonsoft.Json;
using System;
using SQLite;

namespace ApiModel
{
    public class Message : ApiEditbleModel
    {
        [ApiIgnoreField]
        public override string Id { get => base.Id; set => base.Id = value; }

        [JsonProperty(PropertyName = "dateTimeUtc")]
        [JsonConverter(typeof(SqlDateTimeConverter))]
        public DateTime DateTimeUtc { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "supportPerson")]
        public string SupportPerson { get; set; }

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Text { get ; set; }

        [ApiIgnoreField]
        public override bool Deleted { get => base.Deleted;  set => base.Deleted = value; }

        [ApiIgnoreField]
        public override bool Changed { get => base.Changed;  set => base.Changed = value; }

        [ApiIgnoreField]
        public override bool Created { get => base.Created; set => base.Created = value; }
    }
}
