/*
 * Fetches the background video list with a get_videos request and downloads each video to
 * Videos/<id>.mp4 under the app folder. Download streams the body into a .part file and renames it
 * to the final name only after the copy ends. A file at the final path therefore counts as
 * complete and is skipped on later calls. OnDownloadComplete fires for both a fresh and an already
 * present file. Any failure is logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ApiModel
{
    /* Список фоновых видео с сервера и их загрузка в папку приложения */
    public class BackgroundVideoController
    {
        private const string LOG_WHERE = "BackgroundVideo";

        public delegate void DownloadProgressDelegate(BackgroundVideo video, int percent);
        public event DownloadProgressDelegate OnDownloadProgress = (v, p) => { };

        public delegate void DownloadCompleteDelegate(BackgroundVideo video);
        public event DownloadCompleteDelegate OnDownloadComplete = v => { };

        private ApplicationContext context;

        public List<BackgroundVideo> Videos { get; private set; } = new List<BackgroundVideo>();

        public BackgroundVideoController(ApplicationContext context)
        {
            this.context = context;
        }

        public async Task LoadVideos()
        {
            ApiRequest req = new ApiRequest(context.Get<AppSettings>().Guid);
            req.AddCommand("get_videos", null);
            JObject answer = await req.makeRequestAsync();
            // A missing videos field gives an empty list rather than null.
            Videos = answer["videos"]?.ToObject<List<BackgroundVideo>>() ?? new List<BackgroundVideo>();
        }

        public string BuildLocalFileName(BackgroundVideo video)
        {
            return Path.Combine(context.AppFolder, "Videos", video.Id + ".mp4");
        }

        public async Task Download(BackgroundVideo video)
        {
            string fileName = BuildLocalFileName(video);
            try
            {
                if (!File.Exists(fileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    var response = await new ApiHttpClient(context.Get<AppSettings>().Guid)
                        .getAsync($"{ApiRequest.API_URL}video?id={video.Id}", completion: HttpCompletionOption.ResponseHeadersRead);
                    long? total = response.Content.Headers.ContentLength;
                    string partName = fileName + ".part";
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(partName))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read, percent = -1;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            done += read;
                            // Example: 40 MB read of a 100 MB body gives 40. With no
                            // Content-Length, total is null, the comparison is false and p stays
                            // 0.
                            int p = total > 0 ? (int)(done * 100 / total) : 0;
                            // Progress is raised only when the whole percent changes, so a large
                            // file fires at most about 101 events, not one per buffer.
                            if (p != percent)
                                OnDownloadProgress(video, percent = p);
                        }
                    }
                    // A leftover .part from an interrupted attempt is overwritten by File.Create
                    // on the next try.
                    File.Move(partName, fileName);
                }
                OnDownloadComplete(video);
            }
            catch (Exception e)
            {
                context.Get<Logs>().Error(LOG_WHERE, e);
            }
        }
    }
}
