/*
 * Sets the player's bass level from Arg on a pool thread.
 */
using System.Threading.Tasks;
using ApiModel.Api;

namespace ApiModel.Commands
{
    public class SetBassLevel : IScheduleCommand
    {
        public object Arg { get; set; }

        public bool HasArg
        {
            get
            {
                return true;
            }
        }

        public Task Execute(ApplicationContext context)
        {
            return Task.Run(() =>
            {
                // Arg goes through ToString then int.Parse, so both 40 and "40" give 40; text that
                // is not an integer, or a null Arg, faults the returned task.
                context.Get<AudioPlayer>().SetBassLevel(int.Parse(Arg.ToString()));
            });
        }

        public override string ToString()
        {
            return string.Format("Установить BassLevel {0}%", Arg);
        }
    }
}
