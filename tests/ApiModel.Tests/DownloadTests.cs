using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace ApiModel.Tests
{
    public class DownloadTests
    {
        [Fact]
        public async Task GetObjectDownloadsARolOnceUnderTheAppFolder()
        {
            using (var api = new FakeApi((req, body, resp) => FakeApi.Send(resp, "rol audio")))
            using (var app = new TestApp())
            {
                var rol = new AdvertRol { Id = 1, Url = api.BaseUrl + "files/rol1.mp3" };
                var manager = app.Ctx.Get<DownloadbleObjectManager>();

                var fetched = await manager.GetObject(rol);
                Assert.Same(rol, fetched);
                Assert.StartsWith(app.Folder, rol.LocalFileName);
                Assert.Equal("rol audio", File.ReadAllText(rol.LocalFileName));

                await manager.GetObject(rol);
                Assert.Single(api.Requests);
            }
        }
    }
}
