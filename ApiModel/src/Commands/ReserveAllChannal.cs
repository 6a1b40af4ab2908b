/*
 * Hands each playlist channel to the TracksDownloadController on a pool thread to fetch its
 * reserve; Arg is not read, matching HasArg being false.
 */
using System.Threading.Tasks;
using ApiModel.Api;

namespace ApiModel.Commands
{
    public class ReserveAllChannal : IScheduleCommand
    {
        public object Arg { get; set; }

        public bool HasArg
        {
            get
            {
                return false;
            }
        }

        public Task Execute(ApplicationContext context)
        {
            return Task.Run(()=>
            {
                // Only the playlist module is read, so mix channels are not downloaded by this
                // command.
                var channels = context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects;
                foreach(Channel ch in channels)
                {
                    context.Get<TracksDownloadController>().DownloadChannel(ch);
                }
            });
        }

        public override string ToString()
        {
            return "Скачать резерв по всем каналам";
        }
    }
}
