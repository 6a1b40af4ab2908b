/*
 * Starts playback of a channel: Execute resolves Arg by id or as a Channel, and on success hands
 * it to AudioPlayer.StartPlay. An unknown id or a null Arg is logged under a fixed source name and
 * nothing plays.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ApiModel.Api;

namespace ApiModel.Commands
{
    public class StartPlay : IScheduleCommand
    {
        public object Arg { get; set; }

        public bool HasArg
        {
            get
            {
                return true;
            }
        }

        public System.Threading.Tasks.Task Execute(ApplicationContext context)
        {
	        return Task.Run(() =>
            {
                Channel ch;
                // Lookup order is playlist module then mix module, taking the first channel whose
                // Id equals the string.
                if (Arg is string)
                {
                    string id = (string)Arg;
                    ch = context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(c => c.Id.Equals(id)).FirstOrDefault()??
                        context.Get<ApiModulesRegistry>().Module<MixModule>().Objects.Where(c => c.Id.Equals(id)).FirstOrDefault();
                }
                else
                {
                    ch = (Channel)Arg;
                }
                if (ch == null)
                {
                    // The log source here is a literal string, whereas the other commands pass
                    // their type name.
                    context.Get<Logs>().Error("StartPlayCommand", string.Format("Канал с не найден : {0}", Arg));
                    return;
                }

                context.Get<AudioPlayer>().StartPlay(ch);
            });
        }

        public override string ToString()
        {
            return string.Format("Играть : {0}", Arg);
        }
    }
}
