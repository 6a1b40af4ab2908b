/*
 * Test fixtures for the suite. FakeApi serves HTTP on a free loopback port and becomes the API
 * address that ApiRequest uses; RecordingPlayer and RecordingAppManager record calls as strings.
 * TestApp builds an ApplicationContext in its own temporary folder, registering settings,
 * database, logs, module registry, download controller, application manager and player in that
 * order. Its helpers write tracks straight into the database and channels into the playlist
 * module. Dispose disables the checker modules, closes the database and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ApiModel;

namespace ApiModel.Tests
{
    // The API server for a test: an HttpListener on 127.0.0.1 that answers through the test's handler.
    public class FakeApi : IDisposable
    {
        private HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        /// <summary>
        /// Each request together with its body, read before the handler runs; the server loop adds
        /// entries under a lock on this list.
        /// </summary>
        public List<(HttpListenerRequest Request, string Body)> Requests = new List<(HttpListenerRequest, string)>();

        public FakeApi(Action<HttpListenerRequest, string, HttpListenerResponse> handle)
        {
            // Port 0 lets the system pick a free port, which is read and then released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // The API address is static, so the FakeApi created last receives all API requests.
            ApiRequest.API_URL = BaseUrl + "v2/";
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // After Close, GetContextAsync throws and the loop ends.
                    try { c = await listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    lock (Requests) Requests.Add((c.Request, body));
                    // The header is added before the handler runs, so a handler can remove it to
                    // send an unverified answer.
                    c.Response.AddHeader("Cyderex", "1");
                    try { handle(c.Request, body, c.Response); }
                    catch { c.Response.StatusCode = 500; }
                    c.Response.Close();
                }
            });
        }

        public static void Send(HttpListenerResponse resp, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            resp.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    // Records what the commands and checkers ask of the player (the program's BassPlayer is WPF).
    public class RecordingPlayer : AudioPlayer
    {
        public List<string> Calls = new List<string>();

        public RecordingPlayer(ApplicationContext ctx) : base(ctx)
        {
            // The player starts in the stopped state.
            State = new PlayerState.Stopped();
        }

        public override void SetBassLevel(int bl) => Calls.Add($"SetBassLevel {bl}");
        public override void StartPlay(Channel ch) => Calls.Add($"StartPlay {ch.Id}");
        public override void StartPlayAfterAdvert(Channel ch) => Calls.Add($"StartPlayAfterAdvert {ch.Id}");
        public override void PausePlay() => Calls.Add("PausePlay");
        public override void ResumePlay() => Calls.Add("ResumePlay");
        /// <summary>
        /// Only file names are recorded, joined by commas, so the temporary folder's path does not
        /// appear.
        /// </summary>
        public override void PlayRols(IRol[] rols) => Calls.Add("PlayRols " + string.Join(",", rols.Select(r => Path.GetFileName(r.LocalFileName))));
    }

    public class RecordingAppManager : IApplicationManager
    {
        public List<string> Calls = new List<string>();
        public void restart() => Calls.Add("restart");
        public void exit() => Calls.Add("exit");
    }

    // The context as the program builds it at start, in a fresh folder.
    public class TestApp : IDisposable
    {
        public ApplicationContext Ctx = new ApplicationContext();
        public RecordingPlayer Player;
        public string Folder;

        public TestApp(string guid = "device-1")
        {
            // A new GUID in the folder name gives each TestApp its own folder.
            Folder = Path.Combine(Path.GetTempPath(), "velravel-" + Guid.NewGuid());
            Directory.CreateDirectory(Folder);
            Ctx.AppFolder = Folder;
            var settings = new FileAppSettings(Path.Combine(Folder, "settings.json"));
            // Loads from a new file path and then sets the Guid given to the constructor;
            // ExchangeTests reads settings.json back after changes.
            settings.Load();
            settings.Guid = guid;
            Ctx.Register<AppSettings>(settings);
            var db = new Database(Path.Combine(Folder, "velravel.db"));
            db.Init().Wait();
            Ctx.Register<Database>(db);
            // put_logs sends this AppVersion. Init receives the context, which already holds the
            // settings and the database.
            var logs = new DatabaseLogs { AppVersion = "1.0.2.0" };
            logs.Init(Ctx).Wait();
            Ctx.Register<Logs>(logs);
            Ctx.Register<ApiModulesRegistry>(NewRegistry());
            Ctx.Register<DownloadbleObjectManager>(new ApiDownloadbleObjectManager(Ctx));
            // Downloaded files go into Reserv, the same folder AddTrack writes to.
            Ctx.Register<TracksDownloadController>(new TracksDownloadController(Ctx, Path.Combine(Folder, "Reserv")));
            Ctx.Register<IApplicationManager>(new RecordingAppManager());
            Player = new RecordingPlayer(Ctx);
            Ctx.Register<AudioPlayer>(Player);
        }

        public ApiModulesRegistry NewRegistry()
        {
            // Each call builds a new registry over the folder's module files, so it shows only
            // what was saved.
            return new ApiModulesRegistry(FileModuleStorage.InFolder(Folder));
        }

        public Database Db => Ctx.Get<Database>();
        public ApiModulesRegistry Registry => Ctx.Get<ApiModulesRegistry>();

        /// <summary>
        /// Goes through the registry registered in Ctx, which is the same instance the commands
        /// use.
        /// </summary>
        public T Module<T>() where T : ApiModule => Registry.Module<T>();

        public Channel AddChannel(string id, Dictionary<string, int> quota, string stream = null)
        {
            var playlist = Module<PlaylistModule>();
            // Access is set to true and the name repeats the id.
            var ch = new Channel { Id = id, Name = id, Quota = quota, Stream = stream, Access = true };
            playlist.Objects.Add(ch);
            return ch;
        }

        // A reserve track with a file in Reserv, tagged with the given tags.
        public Track AddTrack(int id, DateTime? lastPlayed = null, params string[] tags)
        {
            string dir = Path.Combine(Folder, "Reserv");
            Directory.CreateDirectory(dir);
            // Downloaded is the current time, so age-based removal keeps the track unless a test
            // changes it.
            var track = new Track { Id = id, LocalFileName = Path.Combine(dir, id + ".mp3"), LastPlayed = lastPlayed, Downloaded = DateTime.Now };
            File.WriteAllText(track.LocalFileName, "audio");
            Db.InsertAsync(track).Wait();
            // One tag row per given tag; with no tags, none is added.
            Db.InsertAllAsync(tags.Select(t => new TrackTag { TrackId = id, Name = t })).Wait();
            return track;
        }

        // Unplayed tracks without files, enough for the quota counts.
        public void AddTracks(int firstId, int count, string tag)
        {
            var ids = Enumerable.Range(firstId, count).ToList();
            // LocalFileName is a bare name here, unlike AddTrack's full Reserv path.
            Db.InsertAllAsync(ids.Select(id => new Track { Id = id, LocalFileName = id + ".mp3", Downloaded = DateTime.Now })).Wait();
            Db.InsertAllAsync(ids.Select(id => new TrackTag { TrackId = id, Name = tag })).Wait();
        }

        /// <summary>
        /// Blocks on the async query and returns every log row.
        /// </summary>
        public List<LogRecord> LogRecords() => Db.Table<LogRecord>().ToListAsync().Result;

        public void Dispose()
        {
            // The checkers' minute timers outlive the test: leave them nothing to do.
            Module<AdvertModule>().Enabled = false;
            Module<DayPlansModule>().Enabled = false;
            Module<ScheduleModule>().Enabled = false;
            // The database is closed before the folder that holds its file is deleted.
            Db.CloseAsync().Wait();
            Directory.Delete(Folder, true);
        }
    }
}
