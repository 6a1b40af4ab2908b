/*
 * Clears a channel's reserve: Arg is resolved to a channel by id or by cast, then the channel's
 * next track is fetched and deleted again and again, with each outcome logged, until fetching
 * throws or a track that already failed comes back. TrackTag rows with a null TrackId are purged
 * afterwards. An unresolved channel throws, so the returned task faults.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ApiModel.Api;
using SQLiteNetExtensionsAsync.Extensions;

namespace ApiModel.Commands
{
    public class RemoveReserve : IScheduleCommand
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
            return Task.Run(async () =>
            {
                Database db = context.Get<Database>();

                Channel ch = null;
                // A string Arg is a channel id; the playlist module is searched before the mix
                // module and the first Id match wins.
                if (Arg is string)
                {
                    string id = (string)Arg;
                    ch = context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(c => c.Id.Equals(id)).FirstOrDefault() ??
                        context.Get<ApiModulesRegistry>().Module<MixModule>().Objects.Where(c => c.Id.Equals(id)).FirstOrDefault();
                }
                else
                {
                    // Any non-string Arg is cast, so a null Arg becomes a null channel and reaches
                    // the check below.
                    ch = (Channel)Arg;
                }
                if (ch == null)
                {
                    throw new Exception(string.Format("Не найден канал {0}", Arg));
                }

                // Ids whose Delete threw; without this set the loop could keep fetching the same
                // undeletable track.
                var failed = new System.Collections.Generic.HashSet<int>();
                while(true)
                {
                    try
                    {
                        Track t = await ch.GetNextTrack(context);
                        if (failed.Contains(t.Id))
                            break; // only tracks that could not be deleted are left to pick

                        try
                        {
                            await t.Delete(db);
                            context.Get<Logs>().Info(GetType().Name, string.Format("{0} deleted", t.LocalFileName));
                        }
                        catch (Exception ex)
                        {
                            context.Get<Logs>().Error(GetType().Name, string.Format("Не удалось удалить трек : {0} : {1}", t.LocalFileName, ex.Message));
                            failed.Add(t.Id);
                        }
                    }
                    catch
                    {
                        // An exception from GetNextTrack, or from logging in the inner handler,
                        // ends the loop; this is the only exit besides the repeated-failure check.
                        break;
                    }
                }

                // Removes every TrackTag row whose TrackId is null, whether or not it belonged to
                // a track deleted in this run.
                var unused_tt = await db.Table<TrackTag>().Where(tt => tt.TrackId==null).ToListAsync();
                await db.DeleteAllAsync(unused_tt);
            });
        }

        public override string ToString()
        {
            return string.Format("Удалить резерв по каналу : {0}", Arg);
        }
    }
}
