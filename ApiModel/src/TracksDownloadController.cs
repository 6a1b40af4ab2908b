/*
 * Downloads tracks for a channel one at a time in the background and, after each download, deletes
 * a played track with the same tag. DownloadChannel queues a task that takes the single-slot
 * semaphore and runs DownloadChannelImpl. On success that task queues the next download before
 * releasing, so downloading continues until the channel returns no tag or an error occurs.
 * OnStartDownload and onTrackDownloaded fire once per track, and OnEndDownload fires when the loop
 * stops.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.Diagnostics;
using SQLiteNetExtensionsAsync.Extensions;

// контроллер зкачивает файлы
namespace ApiModel
{
    public class TracksDownloadController
    {
        public delegate void TrackDownloadDelegate(Channel ch, Track track);
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event TrackDownloadDelegate onTrackDownloaded = (Channel a, Track d) => { };

        public delegate void VoidDelegate();
        public event VoidDelegate OnStartDownload = () => { };
        public event VoidDelegate OnEndDownload = () => { };

        private const string LOG_WHERE = "ReserveDownloadController";

        private ApplicationContext context;

        /// <summary>
        /// With one slot, only one DownloadChannelImpl runs at a time, across all channels.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        protected ApiTracksDownloader apiTrackDownloader;
        private Logs logs;

        public TracksDownloadController(ApplicationContext ctx, string dest)
        {
            context = ctx;
            logs = ctx.Get<Logs>();

            if (!Directory.Exists(dest))
            {
                Directory.CreateDirectory(dest);
            }

            // Logs and AppSettings must already be registered in the context, since the downloader
            // authenticates with the settings' Guid.
            apiTrackDownloader = new ApiTracksDownloader(context, new ApiHttpClient(context.Get<AppSettings>().Guid), dest);
        }

        /// <summary>
        /// Downloads track from network source
        /// </summary>
        /// <param name="id"></param>
        public async Task<Track> DownloadTrackById(int id)
        {
            return await apiTrackDownloader.DownloadById(id);
        }

        private async Task DownloadChannelImpl(Channel ch)
        {
            string tag = await ch.GetTagForDownload(context);

            // A null tag means the channel needs nothing more, and this exception ends the
            // download loop.
            if (tag == null) throw new NoTrackNeedException();

            logs.Debug(LOG_WHERE, string.Format("Загрузка трека по тегу : {0}", tag));

            OnStartDownload();

            Track track = await apiTrackDownloader.DownloadByTag(tag);

            var db = context.Get<Database>();
            var playingTrack = context.Get<AudioPlayer>().State.Track;
            int playingTrackId = playingTrack != null ? playingTrack.Id : -1;
            // Find old track and remove
            var all_tracks = await db.GetAllWithChildrenAsync<TrackTag>((tt) => tt.Name == tag && tt.TrackId != playingTrackId, recursive: false);
            // Among entries whose track has been played, takes the one with the latest LastPlayed,
            // so 12:00 is chosen over 10:00. Tracks never played and the playing track are never
            // chosen.
            TrackTag preload_tag = all_tracks.Where(tt => tt.Track != null && tt.Track.LastPlayed != null).OrderBy((tt) => tt.Track.LastPlayed).LastOrDefault();

            onTrackDownloaded(ch, track);
            logs.Info(LOG_WHERE, string.Format("Successfull : {0} : {1} : -1 Мб/с", ch, track.LocalFileName));

            if (preload_tag != null)
            {
                try
                {
                    await preload_tag.Track.Delete(db);
                    logs.Info(LOG_WHERE, string.Format("Deleted old file {0}", preload_tag.Track.LocalFileName));
                }
                catch (Exception e)
                {
                    // The wrapping lets DownloadChannel log just this message and stop the loop.
                    throw new CantDeleteFileException(string.Format("Не удалось удалить файл : {0} : {1}", preload_tag.Track.LocalFileName, e.Message));
                }
            }
        }

        public void DownloadChannel(Channel ch)
        {
            Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    await DownloadChannelImpl(ch);
                    // Queues the next download, whose task waits on the semaphore until the
                    // release below.
                    DownloadChannel(ch);
                    semaphore.Release();
                    return;
                }
                catch (NoTrackNeedException)
                {
                    logs.Debug(LOG_WHERE, String.Format("Загрузка закончена : {0}", ch));
                }
                catch (TrackExistsException exc)
                {
                    logs.Error(LOG_WHERE, exc.Message);
                }
                catch (CantDeleteFileException error_delete)
                {
                    logs.Error(LOG_WHERE, error_delete.Message);
                }
                catch (TaskCanceledException exc)
                {
                    // If the token was cancelled, the full exception is logged; otherwise the
                    // cancellation is reported as a connection timeout.
                    if (exc.CancellationToken.IsCancellationRequested)
                        logs.Error(LOG_WHERE, exc);
                    else
                        logs.Error(LOG_WHERE, "Таймаут подключения");
                }
                catch (Exception e)
                {
                    logs.Error(LOG_WHERE, e);
                }
                // Reached only when the loop stops, after any handled exception.
                OnEndDownload();
                semaphore.Release();
            });
        }
    }
}
