/*
 * Tests the track reserve: TracksDownloadController filling a channel from the tag server and
 * refusing a known id, and Channel.GetNextTrack choosing and updating stored tracks. CommandTests
 * uses the TrackServer and DownloadAndWait helpers too. DownloadAndWait hooks OnEndDownload before
 * it runs the start action, so an end reported during that action is still counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ApiModel.Tests
{
    public class ReserveTests
    {
        // Answers track?tag= and track?id= as the API does: the id in TrackId, the file name in Content-Disposition.
        public static FakeApi TrackServer(int firstId = 100)
        {
            // The handler captures next, so tag requests get ids firstId, firstId + 1 and so on
            // for the server's whole life, while an id request echoes its own id.
            int next = firstId;
            return new FakeApi((req, body, resp) =>
            {
                string id = req.QueryString["id"] ?? (next++).ToString();
                resp.AddHeader("TrackId", id);
                resp.AddHeader("Content-Disposition", $"attachment; filename=\"{id}.mp3\"");
                FakeApi.Send(resp, "audio " + id);
            });
        }

        // Runs start, then waits until the download controller has ended the given number of downloads.
        internal static void DownloadAndWait(TestApp app, Action start, int downloads = 1)
        {
            var done = new TaskCompletionSource<bool>();
            var controller = app.Ctx.Get<TracksDownloadController>();
            // Counts down from the expected number and completes the task at zero; TrySetResult
            // tolerates further ends. The 30 s limit turns a missing end into a failed assertion.
            controller.OnEndDownload += () => { if (--downloads == 0) done.TrySetResult(true); };
            start();
            Assert.True(done.Task.Wait(30000));
        }

        [Fact]
        public async Task DownloadChannelFetchesTracksUntilTheQuotaIsFullAndDropsAPlayedOne()
        {
            using (var api = TrackServer())
            using (var app = new TestApp())
            {
                // 60 tracks on a channel: a quota of 40 asks for 40 * 60 / 40 unplayed tracks.
                var ch = app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 40 });
                // 57 unplayed rock tracks plus the played track 60; track 61 is pop, which is
                // outside this channel's tags.
                app.AddTracks(1, 57, "rock");
                var played = app.AddTrack(60, DateTime.UtcNow.AddDays(-1), "rock");
                app.AddTrack(61, DateTime.UtcNow.AddHours(-1), "pop");

                DownloadAndWait(app, () => app.Ctx.Get<TracksDownloadController>().DownloadChannel(ch));

                // Three downloads bring unplayed rock to 60, and the played track 60 is dropped
                // with its file, so 57 + 1 + 1 + 3 - 1 = 61 rows. The new ids from 100 carry rock
                // tags and files named after them.
                Assert.Equal(61, await app.Db.Table<Track>().CountAsync());
                Assert.Null(await app.Db.FindAsync<Track>(60));
                Assert.False(File.Exists(played.LocalFileName));
                Assert.NotNull(await app.Db.FindAsync<Track>(61));
                var tags = await app.Db.Table<TrackTag>().Where(t => t.TrackId >= 100).ToListAsync();
                Assert.Equal(new[] { "rock", "rock", "rock" }, tags.Select(t => t.Name));
                Assert.All(tags, t => Assert.True(File.Exists(Path.Combine(app.Folder, "Reserv", t.TrackId + ".mp3"))));
                Assert.Contains(app.LogRecords(), l => l.Tag == Logs.TAG_INFO && l.Message.Contains("Successfull"));
                Assert.Equal(3, api.Requests.Count(r => r.Request.Url.Query == "?tag=rock"));
            }
        }

        [Fact]
        public async Task AKnownTrackIdGivesTrackExistsException()
        {
            using (var api = TrackServer())
            using (var app = new TestApp())
            {
                app.AddTrack(7);
                // The server answers id 7 with TrackId 7, which is already stored, so the request
                // is made and the exception then carries that stored track.
                var e = await Assert.ThrowsAsync<TrackExistsException>(() => app.Ctx.Get<TracksDownloadController>().DownloadTrackById(7));
                Assert.Equal(7, e.Track.Id);
                Assert.Equal("/v2/track?id=7", api.Requests.Single().Request.Url.PathAndQuery);
            }
        }

        [Fact]
        public async Task GetNextTrackPlaysAStoredTrackAndDropsOneWithoutFile()
        {
            using (var app = new TestApp())
            {
                var ch = app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 2 });
                var gone = app.AddTrack(1, null, "rock");
                File.Delete(gone.LocalFileName);
                // Track 1 has a row but no file, so GetNextTrack throws and removes the row.
                await Assert.ThrowsAsync<FileNotFoundException>(() => ch.GetNextTrack(app.Ctx));
                Assert.Null(await app.Db.FindAsync<Track>(1));

                app.AddTrack(2, DateTime.UtcNow.AddDays(-1), "rock");
                var track = await ch.GetNextTrack(app.Ctx);

                Assert.Equal(2, track.Id);
                var stored = await app.Db.GetAsync<Track>(2);
                // The chosen track's LastPlayed is written back with the current time.
                Assert.True(stored.LastPlayed > DateTime.UtcNow.AddMinutes(-1));
            }
        }
    }
}
