/*
 * Tests BackgroundVideoController against a local FakeApi whose handler, set up in VideoServer,
 * answers both the list request and the video download. Loading must send a get_videos request and
 * fill Videos. A download must ask for /v2/video with the video's id, report progress up to 100
 * before its completion event, and save the whole body. A video whose local file already exists
 * must complete without any request.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiModel.Tests
{
    public class BackgroundVideoTests
    {
        /// <summary>
        /// Every POST gets a list of one video (Id 3, "Sea") and every other request gets 200000
        /// zero bytes, so the download test can check both the path asked for and the saved size.
        /// </summary>
        static FakeApi VideoServer()
        {
            return new FakeApi((req, body, resp) =>
            {
                if (req.HttpMethod == "POST")
                    FakeApi.Send(resp, @"{""videos"": [{""Id"": 3, ""Name"": ""Sea"", ""Description"": ""Waves"", ""Img"": """", ""Size"": ""200 KB""}]}");
                else
                {
                    // With the length set before writing, HttpListener sends a Content-Length
                    // header instead of a chunked body.
                    resp.ContentLength64 = 200000;
                    resp.OutputStream.Write(new byte[200000], 0, 200000);
                }
            });
        }

        [Fact]
        public async Task LoadVideosAsksTheServerForItsList()
        {
            using (var api = VideoServer())
            using (var app = new TestApp())
            {
                var controller = new BackgroundVideoController(app.Ctx);
                await controller.LoadVideos();
                Assert.Equal("Sea", controller.Videos.Single().Name);
                // The body only has to be JSON with a get_videos key; its value is not checked.
                Assert.NotNull(JObject.Parse(api.Requests.Single().Body)["get_videos"]);
            }
        }

        [Fact]
        public async Task DownloadReportsProgressThenCompletion()
        {
            using (var api = VideoServer())
            using (var app = new TestApp())
            {
                var controller = new BackgroundVideoController(app.Ctx);
                var video = new BackgroundVideo { Id = 3 };
                var events = new List<string>();
                controller.OnDownloadProgress += (v, p) => events.Add(p.ToString());
                controller.OnDownloadComplete += v => events.Add("done " + v.Id);

                await controller.Download(video);

                Assert.Equal("/v2/video?id=3", api.Requests.Single().Request.Url.PathAndQuery);
                // The next-to-last event must be progress 100 and the last the completion.
                // Requiring more than two events demands at least one earlier progress report.
                Assert.Equal("100", events[events.Count - 2]);
                Assert.Equal("done 3", events.Last());
                Assert.True(events.Count > 2);
                Assert.Equal(200000, new FileInfo(controller.BuildLocalFileName(video)).Length);
            }
        }

        [Fact]
        public async Task DownloadOfAVideoAlreadyThereCompletesAtOnce()
        {
            using (var api = VideoServer())
            using (var app = new TestApp())
            {
                var controller = new BackgroundVideoController(app.Ctx);
                var video = new BackgroundVideo { Id = 4 };
                // File.WriteAllText does not create folders, so the folder of the local name is
                // made first.
                Directory.CreateDirectory(Path.GetDirectoryName(controller.BuildLocalFileName(video)));
                File.WriteAllText(controller.BuildLocalFileName(video), "video");
                BackgroundVideo completed = null;
                controller.OnDownloadComplete += v => completed = v;

                await controller.Download(video);

                Assert.Same(video, completed);
                // Seeing the file already there, the controller must fire completion with the very
                // same object and never contact the server.
                Assert.Empty(api.Requests);
            }
        }
    }
}
