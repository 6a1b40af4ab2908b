/*
 * Server module for messages, fetched with "get_messages" and sent with "put_messages", with the
 * list under the "messages" key. It has no module-level changed flag, so its put body comes
 * straight from the list module.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    public class MessagesModule : ApiDataListModule<Message>
    {        
        public override string ApiCommandGet => "get_messages";
        public override string ApiCommandPut => "put_messages";

        public override string ApiResponseName => "messages";

        [JsonProperty(PropertyName = "messages")]
        public override List<Message> Objects { get; set; }
    }
}
