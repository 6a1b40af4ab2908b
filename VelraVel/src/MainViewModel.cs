/*
 * Backs the main window's status bar and player buttons. It reads the audio player, the download
 * controller, the API config module and the settings from the application context, and mirrors
 * their events into bindable properties. It also exposes commands for play/pause, the portal
 * pages, messages, the topmost toggle and exit. The constructor does all of this wiring, so the
 * context must already hold these services when the view model is built. A repeating timer asks
 * the portal for a web advert and navigates the main frame to it unless its id is already stored
 * as viewed. RelayCommand<T> adapts typed delegates to WPF's ICommand.
 */
using ApiModel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using CyderexLibrary;
using System;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
namespace VelraVel
{
    /// <summary>
    /// Model for Status Bar and Player buttons
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read by the advert check, which casts it to MainWindow. If it is unset or holds another
        /// window type, that check fails inside its try block and the failure is only logged.
        /// </summary>
        private MetroWindow window;
        public MetroWindow Window
        {
            get { return window; }
            set { if (Object.Equals(window, value)) return; window = value; OnPropertyChanged("Window"); }
        }

        // Event PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private double top;
        public double Top
        {
            get { return top; }
            set
            {
                if (top == value) return;
                top = value;
                OnPropertyChanged("Top");
            }
        }

        /// <summary>
        /// Has no backing field: the getter always reads the user setting. The setter saves the
        /// settings at once, so the choice persists to the next run.
        /// </summary>
        public bool WindowOnTop
        {
            get { return Properties.Settings.Default.WindowTopmost; }
            set
            {
                if (WindowOnTop == value) return;
                Properties.Settings.Default.WindowTopmost = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("WindowOnTop");
            }
        }

        /// <summary>
        /// Computed on every read and has no setter. Bindings refresh only when "StatusLine" is
        /// raised, which ApiModules_OnModuleUpdate does after a ConfigModule update.
        /// </summary>
        public string StatusLine
        {
            get
            {
                // Remaining minutes are WorkTimeAvailable minus WorkTime. For example, 1440 and
                // 480 give 960, so the shown date is 16 hours from now. If WorkTime exceeds the
                // allowance, the difference is negative and the date falls in the past.
                int remainingMinutes = context.Get<AppSettings>().WorkTimeAvailable - context.Get<AppSettings>().WorkTime;
                string subscribeTo = DateTime.Now.AddMinutes(remainingMinutes).ToString("dd.MM.yyyy");
                ConfigModule config = context.Get<ApiModulesRegistry>().Module<ConfigModule>();
                // Every call needs a "SubscribeTo" resource. A missing key makes the indexer
                // return null, and ToString then throws.
                return String.Format("{0} {1} #{2}; {3} {4}", config.ProviderName, config.DeviceName, config.DeviceId, Application.Current.Resources["SubscribeTo"].ToString(), subscribeTo);
            }
        }

        /// <summary>
        /// Written only by OnPlayerStateChanged, as the localized state name followed by the
        /// channel.
        /// </summary>
        private string _currentState;
        /// <summary>
        /// Контент первого лейбла статусной строки
        /// </summary>
        public string CurrentState
        {
            get { return _currentState; }
            set { if (String.Equals(_currentState, value)) return; _currentState = value; OnPropertyChanged("CurrentState"); }
        }

        private bool isPlaying;
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { if (isPlaying == value) return; isPlaying = value; OnPropertyChanged("IsPlaying"); }
        }
        private bool isDownloading;
        public bool IsDownloading
        {
            get { return isDownloading; }
            set { if (isDownloading == value) return; isDownloading = value; OnPropertyChanged("IsDownloading"); }
        }

        private ICommand openBgVideoCommand;
        public ICommand OpenBgVideoCommand
        {
            get { return openBgVideoCommand; }
            internal set
            {
                if (Object.Equals(openBgVideoCommand, value)) return;
                openBgVideoCommand = value;
                OnPropertyChanged("OpenBgVideoCommand");
            }
        }
        private ICommand openMessagesCommand;
        public ICommand OpenMessagesCommand
        {
            get { return openMessagesCommand; }
            internal set
            {
                if (Object.Equals(openMessagesCommand, value)) return;
                openMessagesCommand = value;
                OnPropertyChanged("OpenMessagesCommand");
            }
        }

        private ICommand openAdminCommand;
        public ICommand OpenAdminCommand
        {
            get { return openAdminCommand; }
            internal set
            {
                if (Object.Equals(openAdminCommand, value)) return;
                openAdminCommand = value;
                OnPropertyChanged("OpenAdminCommand");
            }
        }

        private ICommand openProfileCommand;
        public ICommand OpenProfileCommand
        {
            get { return openProfileCommand; }
            internal set
            {
                if (Object.Equals(openProfileCommand, value)) return;
                openProfileCommand = value;
                OnPropertyChanged("OpenProfileCommand");
            }
        }

        /// <summary>
        /// Typed to MainWindow, so the bound command parameter must be the MainWindow instance, or
        /// the cast in Execute throws.
        /// </summary>
        private RelayCommand<MainWindow> closeAppCommand;
        public RelayCommand<MainWindow> CloseAppCommand
        {
            get { return closeAppCommand; }
            internal set
            {
                if (Object.Equals(closeAppCommand, value)) return;
                closeAppCommand = value;
                OnPropertyChanged("CloseAppCommand");
            }
        }

        private ICommand playPauseCommand;
        public ICommand PlayPauseCommand
        {
            get { return playPauseCommand; }
            internal set
            {
                if (Object.Equals(playPauseCommand, value)) return;
                playPauseCommand = value;
                OnPropertyChanged("PlayPauseCommand");
            }
        }

        private ICommand switchWindowOnTop;
        public ICommand SwitchWindowOnTop
        {
            get { return switchWindowOnTop; }
            internal set
            {
                if (Object.Equals(switchWindowOnTop, value)) return;
                switchWindowOnTop = value;
                OnPropertyChanged("SwitchWindowOnTop");
            }
        }

        private AudioPlayer player;
        private ApplicationContext context;

        /// <summary>
        /// Always takes the first window in the application's window list and uses it as the owner
        /// of error dialogs.
        /// </summary>
        private MetroWindow MainWindow
        {
            get { return ((Application.Current as App).Windows[0] as MetroWindow); }
        }

        /// <summary>
        /// Tries the shell first, so the URL opens in whatever handler the system has for it. On
        /// failure it falls back to the first browser that BrowserApplication lists. If none is
        /// found, or that browser also fails, it logs the error and shows an error dialog without
        /// awaiting it.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception exc)
            {
                context.Get<Logs>().Error("Main", exc);

                // Использовать штатный браузер
                var bl = BrowserApplication.ListBrowsers();
                if (bl.Count > 0)
                    try
                    {
                        bl.First().OpenUrl(url);
                    }
                    catch (Exception exc2)
                    {
                        context.Get<Logs>().Error("Main", exc2);
                        DialogManager.ShowMessageAsync(MainWindow, Application.Current.Resources["Error"].ToString(), Application.Current.Resources["AdminOpenError"].ToString());
                    }
                else
                {
                    context.Get<Logs>().Error("Main", "Не найдены установленные браузеры");
                    DialogManager.ShowMessageAsync(MainWindow, Application.Current.Resources["Error"].ToString(), Application.Current.Resources["AdminOpenError"].ToString());
                }

            }
        }

        /// <summary>
        /// Order matters here. The day-plan checker ticks before player.State is read, and the
        /// current state is copied into IsPlaying and CurrentState before subscribing, so the bar
        /// is correct even if no state event ever fires.
        /// </summary>
        public MainViewModel()
        {
            context = (Application.Current as App).Context;
            player = context.Get<AudioPlayer>();
            player.DayPlanChecker.Tick();
            OnPlayerStateChanged(player.State);
            player.OnStateChange += OnPlayerStateChanged;
            player.OnError += OnPlayerError;
            // The two handlers just flip IsDownloading. Every start must be matched by an end
            // event, or the indicator stays on.
            context.Get<TracksDownloadController>().OnStartDownload += () => { IsDownloading = true; };
            context.Get<TracksDownloadController>().OnEndDownload += () => { IsDownloading = false; };

            OpenAdminCommand = new RelayCommand((o) =>
            {
                // Both portal commands read DeviceId when they run, not when the view model is
                // built, so a device id changed by a later config update is used.
                string deviceId = context.Get<ApiModulesRegistry>().Module<ConfigModule>().DeviceId;
                OpenUrl(string.Format("http://lk.cyderex.example/#view=devices&dev={0}&tab=adv", deviceId));
            });

            OpenProfileCommand = new RelayCommand((o) =>
            {
                string deviceId = context.Get<ApiModulesRegistry>().Module<ConfigModule>().DeviceId;
                OpenUrl(string.Format("http://lk.cyderex.example/#view=devices&dev={0}&tab=user_config", deviceId));
            });

            CloseAppCommand = new RelayCommand<MainWindow>(CloseApp);

            PlayPauseCommand = new RelayCommand((o) =>
            {
                // Chooses the action from the runtime type of the state. Any state other than
                // PlayingState, paused or stopped, resumes playback.
                if (player.State is PlayerState.PlayingState)
                    player.PausePlay();
                else
                    player.ResumePlay();
            });

            OpenMessagesCommand = new RelayCommand<MainWindow>((w) =>
            {
                // Builds a fresh page and a fresh view model on each click, so no messages state
                // carries over between visits.
                w._mainFrame.Navigate(new MessagesPage() { DataContext = new MessagesViewModel() });
            });

            OpenBgVideoCommand = new RelayCommand<MainWindow>((w) =>
            {
                w._mainFrame.Navigate(new VideosPage() { DataContext = new VideosPageViewModel() });
            });

            SwitchWindowOnTop = new RelayCommand((o) =>
            {
                WindowOnTop = !WindowOnTop;
            });

            // Keeps StatusLine in step with configuration changes.
            context.Get<ApiModulesRegistry>().OnModuleUpdate += ApiModules_OnModuleUpdate;

            // The body runs on each timer tick. Every exception inside it is caught and logged, so
            // a failed check never stops later checks.
            new Timer(async () =>
            {
                // A new client is created on each tick, identified by the application Guid from
                // AppSettings.
                ApiHttpClient htmlAdCli = new ApiHttpClient(context.Get<AppSettings>().Guid);
                try
                {
                    var response = await htmlAdCli.getAsync(ApiRequest.HTML_ADVERT_URL, false, false);
                    // Only responses with a status below 400 are considered. Anything else ends
                    // the tick silently.
                    if ((int)response.StatusCode < 400)
                    {
                        // The advert id comes from the HtmlAdvertId response header. A missing or
                        // non-numeric header throws and is logged by the catch below.
                        int htmlAdvertId = Int32.Parse(response.Headers.GetValues("HtmlAdvertId").FirstOrDefault());
                        // An id already present in the ViewedHtmlAdvert table is skipped, so each
                        // advert is shown at most once per recorded id.
                        int cnt = await context.Get<Database>().Table<ViewedHtmlAdvert>().Where(h => h.Id == htmlAdvertId).CountAsync();
                        if (cnt > 0)
                        {
                            context.Get<Logs>().Debug("HtmlAdvert", "Html Реклама уже была показана");
                        }
                        else
                        {
                            var mw = Window as MainWindow;
                            // Navigation touches UI elements, so it is marshalled onto the
                            // window's dispatcher. The id is handed to the page along with the
                            // same URL.
                            mw.Invoke(() =>
                            {
                                mw._mainFrame.Navigate(new HtmlPage() { Url = ApiRequest.HTML_ADVERT_URL, HtmlAdvertId = htmlAdvertId });
                            });
                        }
                    }
                }
                catch (Exception exc)
                {
                    context.Get<Logs>().Debug("HtmlAdvert", exc.Message);
                }
            }, 5000, 60000);
        }

        /// <summary>
        /// Reacts only to ConfigModule updates, because StatusLine draws on provider name, device
        /// name and device id from that module.
        /// </summary>
        private void ApiModules_OnModuleUpdate(ApiModule m)
        {
            if (m is ConfigModule)
            {
                OnPropertyChanged("StatusLine");
            }
        }

        public void OnPlayerStateChanged(PlayerState state)
        {
            IsPlaying = (state is PlayerState.PlayingState);
            // The resource key is the state's class name. For example, a PlayingState on channel 3
            // shows the "PlayingState" resource text followed by 3. Every state type therefore
            // needs a resource with that exact name.
            CurrentState = String.Format("{0} {1}", Application.Current.Resources[state.GetType().Name].ToString(), state.Channel);
        }

        public void OnPlayerError(Exception e)
        {
            // Only WorkBlockedException produces a dialog. All other player errors are ignored
            // here.
            if (e is WorkBlockedException)
                DialogManager.ShowMessageAsync(MainWindow, Application.Current.Resources["Forbidden"].ToString(), Application.Current.Resources["WorkBlocked"].ToString());
        }

        private async void CloseApp(MainWindow w)
        {
            // The window is un-collapsed first so that the confirmation dialog shown over it can
            // be seen.
            if (w.Collapsed)
                w.Collapsed = false; //change to ALT+Tab

            MessageDialogResult result = await DialogManager.ShowMessageAsync(
                    w,
                    Application.Current.Resources["Attention"].ToString(),
                    Application.Current.Resources["ExitDialogMessage"].ToString(),
                    MessageDialogStyle.AffirmativeAndNegative);
            // The application exits only on the affirmative answer. Any other result leaves it
            // running.
            if (result == MessageDialogResult.Affirmative)
            {
                context.Get<IApplicationManager>().exit();
            }
        }
    }

    /// <summary>
    /// Command to run ViewModel Command from c#
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        /// <summary>
        /// The action receives the command parameter cast to T.
        /// </summary>
        readonly Action<T> execute;

        readonly Func<T, bool> canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// canExecute is optional. When it is null, the command is always executable.
        /// </summary>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Hooks into CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its own
        /// input-driven requery cycle instead of being notified by this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // An unboxing cast: a parameter of the wrong type throws InvalidCastException. A null
            // parameter fails for value-type T.
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            // Execute does not check CanExecute. Callers that invoke it directly bypass the
            // predicate.
            execute((T)parameter);
        }

        #endregion
    }
}
