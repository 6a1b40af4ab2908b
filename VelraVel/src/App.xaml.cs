/*
 * Starts the application. A named mutex lets only one instance continue. Settings, database, logs,
 * the module registry and the services are then created and registered in the context in a fixed
 * order, and migrations run. The main window is shown, and only after that do server updates start
 * and playback resume.
 */
namespace VelraVel
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using ApiModel;

    public partial class App : Application
    {
        // одна запущенная копия программы
        public static Mutex mutex;

        public ApplicationContext Context { get; private set; }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // createdNew is false when another process already holds the VelraVel mutex. The
            // static field keeps the mutex referenced for the life of the app.
            mutex = new Mutex(true, "VelraVel", out bool createdNew);
            if (!createdNew)
            {
                Shutdown();
                return;
            }

            // BassPlayer saves Playing as soon as it starts, so it is read first
            bool wasPlaying = VelraVel.Properties.Settings.Default.Playing;
            var ctx = new VelraVelContext();
            Context = ctx;
            ctx.AppFolder = IsolatedStorageFile.GetUserStoreForAssembly().GetPath();

            var settings = new FileAppSettings(Path.Combine(ctx.AppFolder, "settings.json"));
            settings.Load();
            // A device Guid is generated on first run and saved at once. The API clients shown are
            // all constructed with it.
            if (settings.Guid == null)
            {
                settings.Guid = Guid.NewGuid().ToString();
                settings.Save();
            }
            ctx.Register<AppSettings>(settings);

            var db = new Database(Path.Combine(ctx.AppFolder, "velravel.db"));
            await db.Init();
            ctx.Register<Database>(db);

            var logs = new DatabaseLogs { AppVersion = GetVersion() };
            // DatabaseLogs reads ApiModulesRegistry for debug entries, but that registry is
            // registered only a few lines below.
            await logs.Init(ctx);
            ctx.Register<Logs>(logs);
            DispatcherUnhandledException += (s, a) => logs.Exception(a.Exception.ToString());
            AppDomain.CurrentDomain.UnhandledException += (s, a) => logs.Exception(a.ExceptionObject.ToString());

            ctx.Register<ApiModulesRegistry>(new ApiModulesRegistry(FileModuleStorage.InFolder(ctx.AppFolder)));

            ctx.Register<DownloadbleObjectManager>(new ApiDownloadbleObjectManager(ctx));
            ctx.Register<TracksDownloadController>(new TracksDownloadController(ctx, Path.Combine(ctx.AppFolder, "Reserv")));
            ctx.Register<BackgroundVideoController>(new BackgroundVideoController(ctx));
            ctx.Register<IApplicationManager>(new ApplicationManager());
            ctx.Register<AudioPlayer>(new BassPlayer(ctx));
            ctx.Register<ScheduleChecker>(new ScheduleChecker(ctx));

            // Migration runs after every service is registered and before LastRunVersion is
            // overwritten with the current version.
            await Migration.Migrate(ctx);
            settings.LastRunVersion = GetVersion();
            settings.Save();

            var viewModel = new MainViewModel();
            var window = new MainWindow { DataContext = viewModel };
            viewModel.Window = window;
            MainWindow = window;
            window.Show();

            // Updates start only once the window is shown. The first exchange runs after
            // FirstUpdateDelay.
            ctx.StartUpdates();
            if (wasPlaying)
                ctx.Get<AudioPlayer>().ResumePlay();
        }
    }
}
