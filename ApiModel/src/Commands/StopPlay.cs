/*
 * Pauses playback through AudioPlayer.PausePlay on a pool thread; no argument is used, so HasArg
 * reports false.
 */
using System.Threading.Tasks;
using ApiModel.Api;

namespace ApiModel.Commands
{
    public class StopPlay : IScheduleCommand
    {
        public object Arg { get; set; }

        public bool HasArg
        {
            get
            {
                return false;
            }
        }

        public System.Threading.Tasks.Task Execute(ApplicationContext context)
        {
	        return Task.Run(() =>
            {
                // The call is PausePlay; no separate stop method is invoked.
                context.Get<AudioPlayer>().PausePlay();
            });
        }

        public override string ToString()
        {
            return "Приостановить проигрывание";
        }
    }
}
