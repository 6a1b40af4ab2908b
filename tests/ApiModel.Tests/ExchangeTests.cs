/*
 * Runs one ApiVersionExchanger.Exchange round against a FakeApi and checks both directions. It
 * inspects the JSON body built from pending module changes and unsent logs, and the state kept
 * from the server's answer in modules, settings and logs. A second test covers three failures: a
 * device error in the answer, a missing Guid, and an answer without the verification header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiModel.Tests
{
    public class ExchangeTests
    {
        [Fact]
        public async Task ExchangePutsChangesAndLogsAndStoresWhatTheServerSends()
        {
            // The answer grants 1440 of work time as wta, accepts the logs, and sends playlist
            // version 5 with one channel.
            string answer = @"{""wta"": 1440, ""put_logs_result"": ""OK"",
                ""playlist"": {""version"": 5, ""channels"": [{""id"": ""9"", ""name"": ""Lounge"", ""quota"": {""lounge"": 4}}]}}";
            using (var api = new FakeApi((req, body, resp) => FakeApi.Send(resp, answer)))
            using (var app = new TestApp())
            {
                // Only the text and the UTC time of this message are expected in the body; the
                // support person and the Created flag are not sent.
                app.Module<MessagesModule>().Objects.Add(new Message { Text = "Hello", DateTimeUtc = new DateTime(2026, 12, 1, 10, 0, 0), SupportPerson = "Anna", Created = true });
                var schedules = app.Module<ScheduleModule>();
                // Schedule 3 is changed and schedule 4 is deleted, so both are put; schedule 5 has
                // neither flag and is left out, which gives two items.
                schedules.Objects.Add(new Schedule { Id = "3", Enabled = true, Time = DateTime.Today.AddHours(9), Weekdays = new HashSet<int>(), action = "StopPlay", Changed = true });
                schedules.Objects.Add(new Schedule { Id = "4", Deleted = true });
                schedules.Objects.Add(new Schedule { Id = "5", action = "ResumePlay" });
                // Info is set to show that module-level fields such as info and version are not
                // put with the schedules.
                schedules.Info = "info";
                app.Ctx.Get<Logs>().Info("Test", "first");
                var updated = new List<ApiModule>();
                app.Registry.OnModuleUpdate += m => updated.Add(m);

                await new ApiVersionExchanger(app.Ctx).Exchange();

                var (request, body) = api.Requests.Single();
                Assert.Equal("device-1", request.Headers["X-Device-Uid"]);
                JObject sent = JObject.Parse(body);
                var versions = (JObject)sent["version"];
                // A fresh registry has nothing stored, so each of the eight modules reports
                // version -1.
                Assert.Equal(new[] { "advert", "categories", "config", "dayplans", "messages", "mix", "playlist", "schedules" }, versions.Properties().Select(p => p.Name).OrderBy(n => n));
                Assert.All(versions.Properties(), p => Assert.Equal(-1, (int)p.Value));

                var message = (JObject)sent["put_messages"]["messages"].Single();
                Assert.Equal("Hello", (string)message["message"]);
                Assert.Equal("2026-12-01 10:00:00", (string)message["dateTimeUtc"]);
                Assert.Null(message["supportPerson"]);
                Assert.Null(message["created"]);

                var putSchedules = (JObject)sent["put_schedules"];
                Assert.Null(putSchedules["info"]);
                Assert.Null(putSchedules["version"]);
                var putItems = putSchedules["schedules"].ToArray();
                Assert.Equal(2, putItems.Length);
                Assert.Equal("StopPlay", (string)putItems[0]["action"]);
                // The time is sent as hours and minutes only, taken from Today plus 9 hours.
                Assert.Equal("09:00", (string)putItems[0]["time"]);
                // A deleted schedule shrinks to its id and the deleted flag, given as the string
                // 1.
                Assert.True(JToken.DeepEquals(JObject.Parse(@"{""id"": ""4"", ""deleted"": ""1""}"), putItems[1]));
                // There are no advert changes, so no put_adverts key is sent.
                Assert.Null(sent["put_adverts"]);

                var logs = sent["put_logs"];
                // This is the DatabaseLogs.AppVersion that TestApp sets.
                Assert.Equal("1.0.2.0", (string)logs["version"]);
                Assert.Equal("first", (string)logs["logs"].Single()["msg"]);

                Assert.Equal("Lounge", app.Module<PlaylistModule>().Objects.Single().Name);
                // A new registry reads the folder storage, so version 5 here shows that the
                // playlist was saved and not only held in memory.
                Assert.Equal(5, app.NewRegistry().Module<PlaylistModule>().Version);
                // Only the playlist came in the answer, so only the playlist module raised
                // OnModuleUpdate.
                Assert.IsType<PlaylistModule>(updated.Single());

                var saved = new FileAppSettings(Path.Combine(app.Folder, "settings.json"));
                saved.Load();
                // wta is saved into settings.json as WorkTimeAvailable.
                Assert.Equal(1440, saved.WorkTimeAvailable);
                var settings = app.Ctx.Get<AppSettings>();
                // WorkBlocked as exercised: false while time is left, true once WorkTime 1441
                // exceeds 1440, and true when both are 0.
                Assert.False(settings.WorkBlocked);
                settings.WorkTime = 1441;
                Assert.True(settings.WorkBlocked);
                settings.WorkTime = 0;
                settings.WorkTimeAvailable = 0;
                Assert.True(settings.WorkBlocked);
                // The OK for the logs marks the log put with this request as sent. The log written
                // while storing the playlist comes afterwards and stays unsent.
                Assert.All(app.LogRecords().Where(l => l.Message == "first"), l => Assert.True(l.Sent));
                Assert.Contains(app.LogRecords(), l => l.Message == "Updated : playlist : 5" && !l.Sent);
            }
        }

        [Fact]
        public async Task ExchangeResetsAnUnknownDeviceAsksNothingWithoutGuidAndRefusesAnUnverifiedAnswer()
        {
            using (var api = new FakeApi((req, body, resp) => FakeApi.Send(resp, @"{""error"": ""Device not found""}")))
            using (var app = new TestApp())
            {
                // The device error in the answer becomes ApiExceptionResetActivation.
                await Assert.ThrowsAsync<ApiExceptionResetActivation>(() => new ApiVersionExchanger(app.Ctx).Exchange());

                app.Ctx.Get<AppSettings>().Guid = null;
                // Without a Guid the exchange throws before any request, so the server still
                // counts one request.
                await Assert.ThrowsAsync<ApiException>(() => new ApiVersionExchanger(app.Ctx).Exchange());
                Assert.Single(api.Requests);

                app.Ctx.Get<AppSettings>().Guid = "device-1";
                // FakeApi adds its verification header before calling the handler, so removing it
                // here yields an unverified answer. Creating this server also moves
                // ApiRequest.API_URL to it.
                using (var unverified = new FakeApi((req, body, resp) => { resp.Headers.Remove("Cyderex"); FakeApi.Send(resp, @"{""wta"": 1440}"); }))
                {
                    await Assert.ThrowsAsync<NotVerifiedResponseException>(() => new ApiVersionExchanger(app.Ctx).Exchange());
                    Assert.Single(unverified.Requests);
                }
            }
        }
    }
}
