/*
 * Resolves a downloadable object to a local file. If its LocalFileName already names an existing
 * file, the object is returned unchanged. Otherwise the file at its Url is fetched into the app's
 * Downloads folder, and the returned path is stored on the object.
 */
using System.IO;
using System.Threading.Tasks;

namespace ApiModel
{
    /* Скачивает файлы объектов через ApiHttpClient в папку Downloads приложения */
    public class ApiDownloadbleObjectManager : DownloadbleObjectManager
    {
        public ApiDownloadbleObjectManager(ApplicationContext ctx) : base(ctx)
        {
        }

        public override async Task<T> GetObject<T>(T o, bool hashFile = false)
        {
            if (o.LocalFileName != null && File.Exists(o.LocalFileName))
                return o;

            string dir = Path.Combine(context.AppFolder, "Downloads");
            // CreateDirectory does nothing when the folder already exists, so it can run before
            // every download.
            Directory.CreateDirectory(dir);
            o.LocalFileName = await new ApiHttpClient(context.Get<AppSettings>().Guid).getFileAsync(o.Url, dir);
            return o;
        }
    }
}
