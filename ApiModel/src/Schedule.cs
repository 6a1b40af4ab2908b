/*
 * A scheduled action with an enabled flag, a time of day and weekdays. The action is stored as a
 * class name plus a string argument. The Command property turns these into an IScheduleCommand
 * from the ApiModel.Commands namespace, and back again.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ApiModel
{
    public class Schedule : ApiEditbleModel
    {
        [JsonProperty(PropertyName = "enabled")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Enabled { get; set; }

        /// <summary>
        /// A null time is still written to JSON, as null, instead of being left out.
        /// </summary>
        [JsonProperty(PropertyName = "time", NullValueHandling = NullValueHandling.Include)]
        [JsonConverter(typeof(SqlTimeConverter))]
        public DateTime? Time { get; set; }

        [JsonProperty(PropertyName = "weekdays")]
        public HashSet<int> Weekdays { get; set; }

        public string action { get; set; }
        public string action_arg { get; set; }

        [JsonIgnore]
        public IScheduleCommand Command
        {
            get
            {
                try
                {
                    // The type is found by name; action "X" needs a class ApiModel.Commands.X with
                    // a parameterless constructor.
                    var command = (IScheduleCommand)Activator.CreateInstance(Type.GetType("ApiModel.Commands." + action));
                    command.Arg = action_arg;
                    return command;
                }
                catch
                {
                    // Any failure, such as an unknown name or a type that does not implement the
                    // interface, yields null instead of an exception.
                    return null;
                }
            }
            set
            {
                // Only the short class name is stored, which matches the lookup in the getter.
                action = value.GetType().Name;

                // An editable model argument is stored by its Id; any other argument is stored as
                // its ToString text.
                if (value.Arg is ApiEditbleModel) 
                    action_arg = (value.Arg as ApiEditbleModel).Id;
                else
                    action_arg = value.Arg.ToString();
            }
        }
    }
}
