using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ApiModel.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void ModulesStartFromDefaultThenLoadBackWhatWasSaved()
        {
            using (var app = new TestApp())
            {
                Assert.Equal(-1, app.Module<PlaylistModule>().Version);
                Assert.Equal(10, app.Module<AdvertModule>().AddVolume);

                var updated = new List<ApiModule>();
                app.Registry.OnModuleUpdate += m => updated.Add(m);
                var playlist = new PlaylistModule { Version = 7, Objects = new List<Channel> { new Channel { Id = "5", Name = "Jazz", Quota = new Dictionary<string, int> { ["jazz"] = 3 } } } };
                app.Registry.SaveModule(playlist);

                Assert.Same(playlist, app.Module<PlaylistModule>());
                Assert.Equal(new ApiModule[] { playlist }, updated);
                Assert.True(File.Exists(Path.Combine(app.Folder, "PlaylistModule.json")));

                var loaded = app.NewRegistry().Module<PlaylistModule>();
                Assert.Equal(7, loaded.Version);
                Assert.Equal("Jazz", loaded.Objects[0].Name);
                Assert.Equal(3, loaded.Objects[0].Quota["jazz"]);
            }
        }
    }
}
