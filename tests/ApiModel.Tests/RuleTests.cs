/*
 * Checks AppVersion ordering and equality together with ApplicationUpdate.IsVersionGreaterThan,
 * and the MixChannel turn order and its choice of a tag to download.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace ApiModel.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AppVersionOrdersDottedVersionsPartByPart()
        {
            // Parts compare as numbers, not as text: 107 > 99 and 10 > 9.
            Assert.True(new AppVersion("1.0.1.107") > new AppVersion("1.0.1.99"));
            Assert.True(new AppVersion("1.0.9") < new AppVersion("1.0.10"));
            // Missing trailing parts count as zero, and equal versions hash alike, so the set
            // keeps one; any version is greater than null.
            Assert.True(new AppVersion("1.2") == new AppVersion("1.2.0"));
            Assert.Single(new HashSet<AppVersion> { new AppVersion("1.2"), new AppVersion("1.2.0") });
            Assert.True(new AppVersion("2.0") > null);
            Assert.True(new ApplicationUpdate { Version = "1.0.10" }.IsVersionGreaterThan("1.0.9"));
            // IsVersionGreaterThan is strict: equal versions, including 1.0 against 1.0.0, give
            // false, while an extra nonzero part counts as greater.
            Assert.False(new ApplicationUpdate { Version = "1.0.9" }.IsVersionGreaterThan("1.0.9"));
            Assert.False(new ApplicationUpdate { Version = "0.9.9" }.IsVersionGreaterThan("1.0.0"));
            Assert.True(new ApplicationUpdate { Version = "1.0.9.1" }.IsVersionGreaterThan("1.0.9"));
            Assert.False(new ApplicationUpdate { Version = "1.0" }.IsVersionGreaterThan("1.0.0"));
        }

        [Fact]
        public async Task MixChannelFollowsItsQuotaCountsAndAsksForTheMissingTag()
        {
            using (var app = new TestApp())
            {
                app.AddChannel("1", new Dictionary<string, int> { ["rock"] = 60 });
                app.AddChannel("2", new Dictionary<string, int> { ["pop"] = 60 });
                var mix = new MixChannel { Id = "m1", Quota = new Dictionary<string, int> { ["1"] = 2, ["gone"] = 1, ["2"] = 1 } };
                app.AddTrack(1, null, "rock");
                app.AddTrack(2, null, "pop");

                var order = new List<int>();
                for (int i = 0; i < 4; i++) // "gone" is no channel of the playlist: its turn is skipped
                    order.Add((await mix.GetNextTrack(app.Ctx)).Id);
                // Two turns from channel 1 (track 1), one from channel 2 (track 2), and then the
                // cycle starts again with channel 1.
                Assert.Equal(new[] { 1, 1, 2, 1 }, order);

                app.AddTracks(10, 60, "rock");
                // Rock now has 61 tracks against its quota of 60 while pop has 1, so pop is the
                // tag to download; once pop has 61 as well, no tag is needed.
                Assert.Equal("pop", await mix.GetTagForDownload(app.Ctx));
                app.AddTracks(100, 60, "pop");
                Assert.Null(await mix.GetTagForDownload(app.Ctx));
            }
        }
    }
}
