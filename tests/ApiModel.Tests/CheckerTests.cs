/*
 * Tests the schedule, day-plan and advert checkers against a TestApp whose player records each
 * command it gets as a string in Player.Calls, such as "StartPlay m1" or "PlayRols rol3.mp3". The
 * schedule checker is run for a chosen moment and the day-plan checker is ticked by hand. The
 * advert checker's non-public minute tick is called by reflection and then waited for. Tests that
 * read the real clock first wait until the minute is not about to end, so the minute their data is
 * built from is still current when the checker looks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ApiModel.Tests
{
    public class CheckerTests
    {
        /// <summary>
        /// The level goes into action_arg as text and comes back after the command name in the
        /// player's call, so level 10 gives "SetBassLevel 10".
        /// </summary>
        static Schedule SetBass(string id, int level, DateTime time, bool enabled = true, params int[] weekdays)
        {
            return new Schedule { Id = id, Enabled = enabled, Time = time, Weekdays = new HashSet<int>(weekdays), action = "SetBassLevel", action_arg = level.ToString() };
        }

        [Fact]
        public async Task ScheduleCheckerRunsOnlyWhatIsDueNow()
        {
            using (var app = new TestApp())
            {
                // 14 December 2026 is a Monday, weekday 0 when counting from Monday. The run 30
                // seconds later falls in the same minute as each Time.
                var monday = new DateTime(2026, 12, 14, 3, 7, 0);
                app.Module<ScheduleModule>().Objects.AddRange(new[]
                {
                    new Schedule { Id = "1", Enabled = true, Time = monday, Weekdays = new HashSet<int>(), action = "NoSuchCommand" },
                    SetBass("2", 10, monday, true, 0, 3),
                    SetBass("3", 20, monday, false),
                    SetBass("4", 30, monday.AddMinutes(1)),
                    SetBass("5", 40, monday, true, 6),
                    SetBass("6", 50, monday),
                });
                app.Module<ScheduleModule>().Objects.Add(new Schedule { Id = "7", Deleted = true, Enabled = true, Time = monday, Weekdays = new HashSet<int>(), action = "StopPlay" });
                var checker = new ScheduleChecker(app.Ctx);

                // The module is not enabled yet, so this run must hand the player nothing although
                // some entries are due.
                await checker.Run(monday.AddSeconds(30));
                Assert.Empty(app.Player.Calls);

                app.Module<ScheduleModule>().Enabled = true;
                await checker.Run(monday.AddSeconds(30));

                // Only 2 (its weekdays include 0) and 6 (no weekdays, so any day) run, in list
                // order. 3 is disabled, 4 is a minute later, 5 is for weekday 6, 7 is deleted, and
                // 1 gives no call.
                Assert.Equal(new[] { "SetBassLevel 10", "SetBassLevel 50" }, app.Player.Calls);
                // The unknown command in entry 1 must not stop the other entries; it leaves an
                // error record under "Schedules" instead.
                Assert.Contains(app.LogRecords(), l => l.Tag == Logs.TAG_ERROR && l.Where == "Schedules");
            }
        }

        // The checkers' own minute timers fire on the whole minute: tests that go by the clock keep away from it.
        static void AwayFromTheMinuteEnd()
        {
            // Polls every 100 ms, so the wait lasts at most about five seconds.
            while (DateTime.Now.Second >= 55)
                Thread.Sleep(100);
        }

        [Fact]
        public void DayPlanCheckerStartsThePlannedChannelPlansAgainWhenSavedAndPausesAtItsEnd()
        {
            using (var app = new TestApp())
            {
                AwayFromTheMinuteEnd();
                app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 1 });
                app.Module<MixModule>().Objects.Add(new MixChannel { Id = "m1", Quota = new Dictionary<string, int> { ["1"] = 1 } });
                var plans = app.Module<DayPlansModule>();
                plans.Enabled = true;
                // DayOfWeek counts from Sunday = 0; adding 6 mod 7 makes Monday 0 and Sunday 6, so
                // Wednesday (3) becomes 2.
                int today = ((int)DateTime.Now.DayOfWeek + 6) % 7;
                DateTime now = DateTime.Now;
                var plan = new DayPlanSchedule { Id = "1", DayOfWeek = today, StartTime = "00:00", EndTime = "24:00", ChannelId = "m1" };
                plans.Objects.Add(plan);

                app.Player.DayPlanChecker.Tick();
                app.Player.DayPlanChecker.Tick();
                app.Registry.SaveModule(plans);
                // The end is set to the minute caught in now. With the minute end kept away, that
                // is still the current minute, and the next tick must treat the plan as over and
                // pause.
                plan.EndTime = now.ToString("HH:mm");
                app.Player.DayPlanChecker.Tick();
                plan.EndTime = "24:00";
                plan.ChannelId = "1";
                app.Player.DayPlanChecker.Tick();

                // Between them, the repeated tick and the save give exactly one more "StartPlay
                // m1". The changed channel then gives "StartPlay 1".
                Assert.Equal(new[] { "StartPlay m1", "StartPlay m1", "PausePlay", "StartPlay 1" }, app.Player.Calls);

                // Overlapping entries of one day: the first listed plays on.
                plans.Objects.Add(new DayPlanSchedule { Id = "2", DayOfWeek = today, StartTime = "00:00", EndTime = "24:00", ChannelId = "m1" });
                app.Player.DayPlanChecker.Tick();
                // No call is added: the new entry for m1 does not take over from channel 1.
                Assert.Equal(4, app.Player.Calls.Count);
            }
        }

        // Runs the advert checker's minute tick and waits for what it hands the player.
        static void AdvertTick(TestApp app, int calls)
        {
            // Tick is non-public and takes one argument, given null here. Running it on a worker
            // thread with a 10-second wait makes a hang fail the test instead of blocking it.
            var tick = typeof(AdvertChecker).GetMethod("Tick", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(Task.Run(() => tick.Invoke(app.Player.AdvertChecker, new object[] { null })).Wait(10000));
            // What the tick hands the player may arrive after Tick returns, so this polls up to
            // 200 × 50 ms. The exact count check afterwards also fails on extra calls.
            for (int i = 0; i < 200 && app.Player.Calls.Count < calls; i++)
                Thread.Sleep(50);
            Assert.Equal(calls, app.Player.Calls.Count);
        }

        static Advert DueAdvert(string id, bool rotation, params int[] rols)
        {
            DateTime now = DateTime.Now;
            // Cutting the seconds lets the start fall on a whole minute, 30 minutes back. At
            // 10:42:20 the window is 10:12 to 11:42, and 30 elapsed minutes is a multiple of the
            // 15-minute interval, so the advert is due. The dates allow one day either way.
            DateTime minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            return new Advert
            {
                Id = id, Enabled = true, Rotation = rotation, DateStart = now.AddDays(-1), DateEnd = now.AddDays(1),
                TimeStart = minute.AddMinutes(-30), TimeEnd = minute.AddHours(1), Interval = 15,
                AdvertRolIds = rols.ToList(), Weekdays = new HashSet<int>()
            };
        }

        [Fact]
        public void AdvertCheckerPlaysTheRolsOfADueAdvertFetchingAMissingFile()
        {
            // Every request gets the body "rol", which becomes the fetched rol file.
            using (var api = new FakeApi((req, body, resp) => FakeApi.Send(resp, "rol")))
            using (var app = new TestApp())
            {
                AwayFromTheMinuteEnd();
                var adverts = app.Module<AdvertModule>();
                adverts.Enabled = true;
                var track = app.AddTrack(1);
                // Rol 1 uses a track's local file and rol 2 has only a URL, so it must be fetched.
                // Rol 3 belongs to the adverts that must not play.
                adverts.AvailableRols = new List<AdvertRol>
                {
                    new AdvertRol { Id = 1, LocalFileName = track.LocalFileName },
                    new AdvertRol { Id = 2, Url = api.BaseUrl + "files/jingle.mp3" },
                    new AdvertRol { Id = 3, LocalFileName = "rol3.mp3" },
                };
                adverts.Objects.Add(DueAdvert("10", false, 1, 2));
                var notDue = DueAdvert("11", false, 3);
                // Starting one minute later leaves 29 elapsed minutes, not a multiple of 15, so
                // this advert is not due.
                notDue.TimeStart = notDue.TimeStart.AddMinutes(1);
                var otherDay = DueAdvert("12", false, 3);
                otherDay.Weekdays.Add((int)DateTime.Now.DayOfWeek); // weekdays count from Monday = 0: this is tomorrow
                var ended = DueAdvert("13", false, 3);
                ended.DateStart = DateTime.Now.AddDays(-3);
                ended.DateEnd = DateTime.Now.AddDays(-1);
                var notStarted = DueAdvert("14", false, 3);
                notStarted.DateStart = DateTime.Now.AddDays(1);
                var noInterval = DueAdvert("15", false, 3);
                noInterval.Interval = 0; // plays at its start only
                adverts.Objects.AddRange(new[] { notDue, otherDay, ended, notStarted, noInterval });

                AdvertTick(app, 1);

                // Only advert 10 plays, its rols in their listed order. The fetched rol is named
                // after the last part of its URL.
                Assert.Equal("PlayRols 1.mp3,jingle.mp3", app.Player.Calls[0]);
                Assert.Equal("/files/jingle.mp3", api.Requests.Single().Request.Url.AbsolutePath);
                // A new registry reads the fetched file's name back, so it was saved with the
                // module, not only kept in memory.
                Assert.NotNull(app.NewRegistry().Module<AdvertModule>().AvailableRols[1].LocalFileName);

                // Every file is at hand now, so a tick plays at once: a disabled module plays nothing.
                adverts.Enabled = false;
                // The count is already 1, so this checks that the tick added no call.
                AdvertTick(app, 1);
            }
        }

        [Fact]
        public async Task AdvertRotationTakesANewRolThenTheLeastRecentlyPlayed()
        {
            using (var app = new TestApp())
            {
                AwayFromTheMinuteEnd();
                var adverts = app.Module<AdvertModule>();
                adverts.Enabled = true;
                // Every rol has a local file, so nothing is fetched here.
                adverts.AvailableRols = new[] { 1, 2, 3 }.Select(id => new AdvertRol { Id = id, LocalFileName = $"rol{id}.mp3" }).ToList();
                adverts.Objects.Add(DueAdvert("10", true, 1, 2, 3));
                // Advert 11 has no rols and must give no call: two ticks give two calls in all.
                adverts.Objects.Add(DueAdvert("11", true));
                // Rol 1 was last played two days ago, rol 2 one day ago, and rol 3 never. The
                // first tick takes rol 3 as new, and the second takes rol 1 as the least recently
                // played.
                await app.Db.InsertAllAsync(new[]
                {
                    new AdvertRolHistory { AdvertId = 10, AdvertRolId = 1, LastPlayed = DateTime.Now.AddDays(-2) },
                    new AdvertRolHistory { AdvertId = 10, AdvertRolId = 2, LastPlayed = DateTime.Now.AddDays(-1) },
                });

                AdvertTick(app, 1);
                AdvertTick(app, 2);

                Assert.Equal(new[] { "PlayRols rol3.mp3", "PlayRols rol1.mp3" }, app.Player.Calls);
                var history = await app.Db.Table<AdvertRolHistory>().OrderBy(h => h.LastPlayed).ToListAsync();
                // Three rows remain, ordered 2, 3, 1. Rol 3 gained one row, and rol 1's existing
                // row got the newest play time rather than a second row being added.
                Assert.Equal(new[] { 2, 3, 1 }, history.Select(h => h.AdvertRolId));
            }
        }
    }
}
