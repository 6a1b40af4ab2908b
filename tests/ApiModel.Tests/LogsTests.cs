/*
 * Checks DatabaseLogs through the log table. It covers Debug records depending on
 * ConfigModule.DebugLog at the time of the call, an extra object being stored as JSON, and the log
 * still being usable after ClearLogs.
 */
using System.Linq;
using System.Threading.Tasks;
using ApiModel.Commands;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiModel.Tests
{
    public class LogsTests
    {
        [Fact]
        public void DebugRecordsAreKeptOnlyWhileDebugLogIsOn()
        {
            using (var app = new TestApp())
            {
                var logs = app.Ctx.Get<Logs>();
                // DebugLog is still off, so this record is dropped.
                logs.Debug("Test", "hidden");
                app.Module<ConfigModule>().DebugLog = true;
                logs.Debug("Test", "shown");
                logs.Info("Test", "with extra", new PlaybackHistoryItem { channel = "1", trackId = 2 });

                var records = app.LogRecords();
                Assert.Equal(new[] { "shown", "with extra" }, records.Select(r => r.Message));
                Assert.Equal(Logs.TAG_DEBUG, records[0].Tag);
                // The extra object is serialized as JSON into ExtendedString.
                Assert.Equal(2, (int)JObject.Parse(records[1].ExtendedString)["trackId"]);
            }
        }

        [Fact]
        public async Task ClearLogsEmptiesTheTableAndLogsStillWrite()
        {
            using (var app = new TestApp())
            {
                app.Ctx.Get<Logs>().Info("Test", "old");
                await new ClearLogs().Execute(app.Ctx);
                app.Ctx.Get<Logs>().Info("Test", "new");
                Assert.Equal("new", app.LogRecords().Single().Message);
            }
        }
    }
}
