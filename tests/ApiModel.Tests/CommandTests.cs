/*
 * Runs each command class through Execute against a TestApp context and checks what it changes in
 * the recording player, the database, the reserve folder, the settings and the logs. Each test
 * builds a fresh TestApp, sets up channels and tracks with its helpers, runs one or more commands
 * in order and then asserts. Tests that download start a ReserveTests.TrackServer first, which
 * also points the API address at that local server. They then wait on the download controller
 * through ReserveTests.DownloadAndWait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiModel.Commands;
using Xunit;

namespace ApiModel.Tests
{
    public class CommandTests
    {
        [Fact]
        public async Task PlayerCommandsReachThePlayer()
        {
            using (var app = new TestApp())
            {
                // Channel 1 has a quota of one for rock, and the mix m1 draws from channel 1, so
                // "1" and "m1" below both name a playable channel.
                app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 1 });
                app.Module<MixModule>().Objects.Add(new MixChannel { Id = "m1", Quota = new Dictionary<string, int> { ["1"] = 1 } });

                await new StartPlay { Arg = "1" }.Execute(app.Ctx);
                await new StartPlay { Arg = "m1" }.Execute(app.Ctx);
                // 404 matches no channel and no mix, so the player records nothing for it; only an
                // error log naming the id is expected.
                await new StartPlay { Arg = "404" }.Execute(app.Ctx);
                // The player records StopPlay as PausePlay, as the assertion below shows.
                await new StopPlay().Execute(app.Ctx);
                await new ResumePlay().Execute(app.Ctx);
                await new SetBassLevel { Arg = "30" }.Execute(app.Ctx);

                Assert.Equal(new[] { "StartPlay 1", "StartPlay m1", "PausePlay", "ResumePlay", "SetBassLevel 30" }, app.Player.Calls);
                Assert.Contains(app.LogRecords(), l => l.Tag == Logs.TAG_ERROR && l.Message.Contains("404"));
            }
        }

        [Fact]
        public async Task TrackPlayPlaysTheTrackAtHandOrDownloadsIt()
        {
            using (var api = ReserveTests.TrackServer())
            using (var app = new TestApp())
            {
                // Track 5 is stored with its file, so TrackPlay plays it without a request. Track
                // 8 is unknown, so one track?id=8 request is made, the server names the file
                // 8.mp3, and the track is stored afterwards.
                app.AddTrack(5);
                await new TrackPlay { Arg = "5" }.Execute(app.Ctx);
                await new TrackPlay { Arg = "8" }.Execute(app.Ctx);

                Assert.Equal(new[] { "PlayRols 5.mp3", "PlayRols 8.mp3" }, app.Player.Calls);
                Assert.Equal("/v2/track?id=8", api.Requests.Single().Request.Url.PathAndQuery);
                Assert.NotNull(await app.Db.FindAsync<Track>(8));
            }
        }

        [Fact]
        public async Task ReserveCommandsStartDownloads()
        {
            using (var api = ReserveTests.TrackServer())
            using (var app = new TestApp())
            {
                app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 60 });
                app.AddChannel("2", new Dictionary<string, int> { ["pop"] = 60 });
                // 59 tracks per tag leave each channel one track short of its quota of 60, so each
                // reserve command has exactly one track to fetch.
                app.AddTracks(1, 59, "rock");
                app.AddTracks(201, 59, "pop");

                // Only channel 1 is reserved, so the single request asks for its rock tag.
                ReserveTests.DownloadAndWait(app, () => new ReserveChannal { Arg = "1" }.Execute(app.Ctx).Wait());
                Assert.Equal(new[] { "/v2/track?tag=rock" }, api.Requests.Select(r => r.Request.Url.PathAndQuery));

                // Rock now has 59 + 1 downloaded + this one = 61 tracks, which is above its quota,
                // so the reserve of all channels below is expected to ask only for pop.
                app.AddTrack(300, null, "rock");
                ReserveTests.DownloadAndWait(app, () => new ReserveAllChannal().Execute(app.Ctx).Wait(), 2);
                Assert.Equal("/v2/track?tag=pop", api.Requests.Last().Request.Url.PathAndQuery);
                // 59 rock + 59 pop + the first download + track 300 gives 120 rows; one pop
                // download makes 121, even though two ended downloads are awaited above.
                Assert.Equal(121, await app.Db.Table<Track>().CountAsync());
            }
        }

        [Fact]
        public async Task RemoveReserveEmptiesOnlyThatChannel()
        {
            using (var app = new TestApp())
            {
                app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 2 });
                app.AddChannel("2", new Dictionary<string, int> { ["pop"] = 2 });
                var rock = app.AddTrack(1, null, "rock");
                app.AddTrack(2, null, "rock");
                app.AddTrack(3, null, "pop");

                // Channel 1's quota names only rock, so tracks 1 and 2 go, together with their tag
                // rows and files, while the pop track 3 stays.
                await new RemoveReserve { Arg = "1" }.Execute(app.Ctx);

                Assert.Equal(new[] { 3 }, (await app.Db.Table<Track>().ToListAsync()).Select(t => t.Id));
                Assert.Equal(new[] { "pop" }, (await app.Db.Table<TrackTag>().ToListAsync()).Select(t => t.Name));
                Assert.False(File.Exists(rock.LocalFileName));

                // A file that can't be deleted stays, and the removal still ends.
                var locked = app.AddTrack(4, null, "rock");
                // Sets the immutable flag so that deleting this track's file fails.
                Chattr("+i", locked.LocalFileName);
                try
                {
                    // The removal races a 10 s delay, so a removal that hangs on the locked file
                    // fails the test instead of stalling it.
                    var removal = new RemoveReserve { Arg = "1" }.Execute(app.Ctx);
                    Assert.Same(removal, await Task.WhenAny(removal, Task.Delay(10000)));
                    // Track 4 keeps its row because its file could not be deleted, and the error
                    // is expected under the RemoveReserve source.
                    Assert.Equal(new[] { 3, 4 }, (await app.Db.Table<Track>().ToListAsync()).Select(t => t.Id));
                    Assert.Contains(app.LogRecords(), l => l.Tag == Logs.TAG_ERROR && l.Where == "RemoveReserve");
                }
                finally
                {
                    // The flag is cleared in finally because TestApp.Dispose deletes the folder
                    // recursively, and an immutable file would stop that.
                    Chattr("-i", locked.LocalFileName);
                }
            }
        }

        // Locks a file against deletion, root or not.
        static void Chattr(string flag, string file)
        {
            // The path is quoted so that a temporary folder containing spaces still passes as one
            // argument.
            var p = System.Diagnostics.Process.Start("chattr", $"{flag} \"{file}\"");
            p.WaitForExit();
            // A nonzero exit, for instance when the flag may not be set, fails the test here
            // rather than later.
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public async Task RemoveOldAndAllReserve()
        {
            using (var app = new TestApp())
            {
                var old = app.AddTrack(1, null, "rock");
                // Downloaded five days ago, which is past the 3 days given below; track 2 keeps
                // the current time that AddTrack set. UpdateAsync writes the new time to the row.
                old.Downloaded = DateTime.Now.AddDays(-5);
                await app.Db.UpdateAsync(old);
                app.AddTrack(2, null, "rock");

                await new RemoveOldReserve { Arg = "3" }.Execute(app.Ctx);
                Assert.Equal(new[] { 2 }, (await app.Db.Table<Track>().ToListAsync()).Select(t => t.Id));
                Assert.False(File.Exists(old.LocalFileName));

                // RemoveAllReserve then drops the remaining track 2 and every tag row, whatever
                // their age.
                await new RemoveAllReserve().Execute(app.Ctx);
                Assert.Equal(0, await app.Db.Table<Track>().CountAsync());
                Assert.Equal(0, await app.Db.Table<TrackTag>().CountAsync());
            }
        }

        [Fact]
        public async Task RemoveUnusedReservDropsRowsWithoutFilesAndFilesWithoutRows()
        {
            using (var app = new TestApp())
            {
                var kept = app.AddTrack(1, null, "rock");
                var lost = app.AddTrack(2, null, "rock");
                // Track 2 keeps its row but loses its file, and the stray file is the opposite
                // case: a file in Reserv with no row.
                File.Delete(lost.LocalFileName);
                string stray = Path.Combine(app.Folder, "Reserv", "stray.mp3");
                File.WriteAllText(stray, "audio");

                await new RemoveUnusedReserv().Execute(app.Ctx);

                Assert.Equal(new[] { 1 }, (await app.Db.Table<Track>().ToListAsync()).Select(t => t.Id));
                // Track 2's tag row is removed along with its track row.
                Assert.Equal(new[] { 1 }, (await app.Db.Table<TrackTag>().ToListAsync()).Select(t => t.TrackId));
                Assert.True(File.Exists(kept.LocalFileName));
                Assert.False(File.Exists(stray));
            }
        }

        [Fact]
        public async Task ResetActivationClearsGuidAndLogs()
        {
            using (var app = new TestApp())
            {
                app.Ctx.Get<Logs>().Info("Test", "before reset");
                // On Windows the open database keeps its folder; here the folder that goes is another one.
                app.Ctx.AppFolder = Directory.CreateDirectory(Path.Combine(app.Folder, "user")).FullName;
                // A module file is written so that the removal is tested on a folder with content
                // in it.
                File.WriteAllText(Path.Combine(app.Ctx.AppFolder, "PlaylistModule.json"), "{}");

                await new ResetActivation().Execute(app.Ctx);

                Assert.False(Directory.Exists(app.Ctx.AppFolder));

                Assert.Null(app.Ctx.Get<AppSettings>().Guid);
                // settings.json lies in app.Folder, outside the removed folder, so a fresh
                // FileAppSettings reading it shows that the cleared Guid was saved.
                var saved = new FileAppSettings(Path.Combine(app.Folder, "settings.json"));
                saved.Load();
                Assert.Null(saved.Guid);
                // The log written before the reset is gone as well.
                Assert.Empty(app.LogRecords());
            }
        }

        [Fact]
        public async Task RestartAppReachesTheApplicationManager()
        {
            using (var app = new TestApp())
            {
                await new RestartApp().Execute(app.Ctx);
                // TestApp registers a RecordingAppManager, so the cast holds.
                Assert.Equal(new[] { "restart" }, ((RecordingAppManager)app.Ctx.Get<IApplicationManager>()).Calls);
            }
        }
    }
}
