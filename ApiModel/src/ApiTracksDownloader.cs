/*
 * Downloads one track by tag or by id into the dest folder and records it in the database. The
 * server gives the track id in a TrackId response header. If a track with that id is already
 * stored, TrackExistsException carries the existing record and nothing is written. Otherwise the
 * body is saved under the Content-Disposition file name, and the track and its tag rows are
 * inserted in one transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ApiModel
{
    /* Загружает треки резерва с сервера и сохраняет их в базе */
    public class ApiTracksDownloader
    {
        private ApplicationContext context;
        private ApiHttpClient client;
        private string dest;

        public ApiTracksDownloader(ApplicationContext context, ApiHttpClient client, string dest)
        {
            this.context = context;
            this.client = client;
            this.dest = dest;
        }

        public Task<Track> DownloadByTag(string tag)
        {
            return Download($"{ApiRequest.API_URL}track?tag={tag}", tag);
        }

        public Task<Track> DownloadById(int id)
        {
            return Download($"{ApiRequest.API_URL}track?id={id}", null);
        }

        private async Task<Track> Download(string url, string tag)
        {
            var response = await client.getAsync(url);
            // GetValues throws when the header is absent, and int.Parse throws when its value is
            // not a number.
            int id = int.Parse(response.Headers.GetValues("TrackId").First());

            var db = context.Get<Database>();
            Track existing = await db.FindAsync<Track>(id);
            if (existing != null)
                throw new TrackExistsException(existing);

            // Path.GetFileName keeps only the last segment of the server's file name, so the file
            // lands directly in dest.
            string fileName = Path.Combine(dest, Path.GetFileName(response.Content.GetContentDispositionFileName()));
            using (var fileStream = File.Create(fileName))
                await response.Content.CopyToAsync(fileStream);

            var track = new Track { Id = id, LocalFileName = fileName, Downloaded = DateTime.Now };
            if (tag != null)
                track.TrackTags.Add(new TrackTag { TrackId = id, Name = tag });
            // The track row and its tag rows are inserted in one transaction, so they are stored
            // together or not at all.
            await db.RunInTransactionAsync(tran =>
            {
                tran.Insert(track);
                tran.InsertAll(track.TrackTags);
            });
            return track;
        }
    }
}
