/*
 * Plays a channel through BassHelper's mixer, breaks into it with advert rols, and tracks progress
 * in State and PrevState. StartPlay opens the online stream or falls back to a reserve track. Each
 * stream's onStartPlay reaches SyncStartPlay, which sets the state, fades out older streams and
 * restarts the reserve-download timer, while onPreEnd and onDownloadBreak chain to the next
 * stream. PlayRols fades the audio out, playRol then drains rolsStack one rol per onStop, and
 * resumeAfterRols returns to the channel. activeStreams holds the streams that are playing in the
 * mixer or held paused out of it.
 */
namespace VelraVel
{
    using ApiModel;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Schedulers;
    using System.Windows;
    using Un4seen.Bass;

    class BassPlayer : AudioPlayer
    {
        public const int FadeOutTime = 1000;
        public const int FadeInTime = 300;
        public BassStream advertStream;
        private const string LOG_WHERE = "PlayerController";
        /// <summary>
        /// Every assignment also stores in the user settings whether the new state is PlayingState,
        /// and saves them to disk.
        /// </summary>
        public override PlayerState State
        {
            get
            {
                return base.State;
            }

            protected set
            {
                base.State = value;
				Properties.Settings.Default.Playing = State is PlayerState.PlayingState;
				Properties.Settings.Default.Save();
			}
        }
        // Объекты стримов
        // количество активных стримов.
        public BlockingCollection<BassStream> activeStreams = new BlockingCollection<BassStream>();
        // Хелпер для Bass
        private BassHelper BassH { get; set; }
        // Стек с ролами для проигрывания
        private ConcurrentStack<IRol> rolsStack = new ConcurrentStack<IRol>();
        // Описание синхронизаций для которых вызывается SyncStopPlay
        private Dictionary<int, List<int>> syncMap = new Dictionary<int, List<int>>();
        // Танский источник для функции отмены
        private CancellationTokenSource cts = new CancellationTokenSource();
        Logs logs;
        LimitedConcurrencyLevelTaskScheduler lcts;
        TaskFactory taskFactory;
        ApiModel.Timer reservDownloadTimer;
        /// <summary>
        /// Captured at construction; StartPlay uses it to change the state on the UI thread when
        /// work is blocked.
        /// </summary>
        System.Windows.Threading.Dispatcher Disp = Application.Current.Dispatcher;

        public BassPlayer(ApplicationContext ctx) : base(ctx)
        {
            logs = ctx.Get<Logs>();
            lcts = new LimitedConcurrencyLevelTaskScheduler(1);
            taskFactory = new TaskFactory(lcts);
            BassH = new BassHelper(ctx);

			// Restores the last played channel by id, searching the playlist module first and then
			// the mix module. If neither has it, the initial Stopped state has a null Channel.
			var LastChannelId = Context.Get<AppSettings>().LastChannelId;

            Channel channel = Context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(ch => ch.Id.Equals(LastChannelId)).FirstOrDefault();
            if (channel == null)
                channel = Context.Get<ApiModulesRegistry>().Module<MixModule>().Objects.Where(ch => ch.Id.Equals(LastChannelId)).FirstOrDefault();

            State = new PlayerState.Stopped() { Channel = channel };
        }

        /// <summary>
        /// BassHelper.Init reports failure by throwing, so the exception is logged here and turned
        /// into false.
        /// </summary>
        public bool Init()
        {
            try
            {
                return BassH.Init();
            }
            catch (Exception e)
            {
                logs.Error(LOG_WHERE, e.Message);
                return false;
            }
        }


        /// <summary>
        /// Detaches every active stream from the mixer without disposing it, so ResumePlay can add
        /// the same streams back and restore PrevState.
        /// </summary>
        public override void PausePlay()
        {
            foreach (var stream in activeStreams)
            {
                BassH.PauseStream(stream);
            }

            State = new PlayerState.Paused(State);
        }

        /// <summary>
        /// Resumes in three steps. Streams still held are re-added to the mixer and PrevState is
        /// restored. Failing that, the state's channel is started. Failing that, the first playlist
        /// channel is started, and First throws if the playlist module is empty.
        /// </summary>
        public override void ResumePlay()
        {
            if (activeStreams.Count > 0)
            {
                foreach (var stream in activeStreams)
                {
                    BassH.PlayStream(stream);
                }
                State = PrevState;
                return;
            }
            
            if (State.Channel != null)
            {
                StartPlay(State.Channel);
                return;
            }

            StartPlay(Context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.First());

        }

        /// <summary>
        /// Rols are pushed in reverse so rols[0] ends on top: [A,B,C] pushes C,B,A and A plays
        /// first. During an advert, new rols go above the remaining ones, so with Y,Z left, [A,B]
        /// plays A,B,Y,Z. The call is ignored in any state other than advert, online or reserve
        /// playing.
        /// </summary>
        public override void PlayRols(IRol[] rols)
        {
            if (State is PlayerState.PlayingAdvert) // если качаем/играем рол
                // то просто добавляем к общему стэку
            {
                foreach (var rol in Enumerable.Reverse(rols))
                {
                    rolsStack.Push(rol);
                }
                return;
            }
            
            if(State is PlayerState.PlayingOnline || State is PlayerState.PlayingReserv)
            {
                foreach (var rol in Enumerable.Reverse(rols))
                {
                    rolsStack.Push(rol);
                }
            
                // The state changes before the fade task starts, so a second PlayRols during the
                // fade only adds to the stack.
                State = new PlayerState.PlayingAdvert(State);

                var task = new Task(() =>
                {
                    foreach (var stream in activeStreams)
                    {
                        stream.SlideVolume(0f, FadeOutTime);
                    }
                    
                    // Waits out the fade before detaching the streams, so they leave the mixer at
                    // zero volume.
                    Task.Delay(FadeOutTime).Wait();
                    // Обновить состояние провиженов и пауз
                    foreach (var stream in activeStreams)
                    {
                        BassH.PauseStream(stream);
                    }

                    // Streams with an http URL are disposed and cleared, so resumeAfterRols later
                    // finds no stream and restarts the channel; a local reserve stream stays in
                    // activeStreams.
                    if (State.Url.Contains("http"))
                    {
                        foreach(var stream in activeStreams)
                        {
                            stream.Dispose();
                        }

                        activeStreams.Clear();
                    }

                });

                // ContinueWith runs playRol whether the fade task completed or faulted.
                task.ContinueWith((t) => {
                    playRol();
                });

                task.Start();
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await, and its failures go to
        /// NotifyOnError and the logs instead of being thrown. Each call adds a new stream; the
        /// previous one is faded out only when the new one starts, in SyncStartPlay.
        /// </summary>
        public override async void StartPlay(Channel ch)
        {
            // BASS is initialized on the first play, or again if an earlier Init failed.
            if (!BassH.isBassInit && !Init())
            {
                NotifyOnError(new Exception("Не удалось инициализировать аудиоустройство"));
                return;
            }

            if (Context.Get<AppSettings>().WorkBlocked)
            {
                Disp.Invoke(() =>
                    {
                        State = new PlayerState.Stopped(State);
                        NotifyOnError(new WorkBlockedException());
                    });
                return;
            }
			
            // Если проигрывается рол то нужно отменить
            if (State is PlayerState.PlayingAdvert)
            {
                // Starting a channel cancels the advert: the remaining rols are dropped and the
                // current advert stream is freed.
                rolsStack.Clear();
                advertStream?.Dispose();
            }
#pragma warning disable 4014
            // The work runs on the thread pool, so the state changes inside it happen off the UI
            // thread.
            await Task.Run(async () =>
            {
                BassStream stream = null;
                // Если Сток задан и он онлайн проигрываем его
                if (ch.Stream != null && ch.Stream.IsOnline())
                {
                    // An online stream that fails PrepareAsync is disposed and set to null, which
                    // sends control to the reserve branch below.
                    stream = new BassStream(ch.Stream);
                    State = new PlayerState.Buffering() { Channel = ch, Url = ch.Stream };
                    try
                    {
                        await stream.PrepareAsync();
                    }
                    catch (Exception e)
                    {
                        logs.Error(LOG_WHERE, e);
                        stream.Dispose();
                        stream = null;
                    }
                }
                // если сток не задан или явл оффлайн то воспроизводим резервные треки
                if (stream == null)
                {
                    try
                    {
                        // Получаем следующий трек для воспроизведения
                        
                        var track = await ch.GetNextTrack(Context);
                       
                        stream = new BassStream(track.LocalFileName);

                        State = new PlayerState.Buffering()
                        {
                            Channel = ch,
                            Url = track.LocalFileName,
                            Track = track
                        };
                    }
                    catch (Exception e)
                    {
                        if (e is FileNotFoundException)
                        {
                            logs.Error(LOG_WHERE, e.Message);
                        }
                        else
                        {
                            logs.Error(LOG_WHERE, e);
                        }
                        
                        // Without a playable reserve track the state stays Buffering for ch. A
                        // download of the channel starts, and WaitForTrackDownload restarts play
                        // once a track arrives.
                        State = new PlayerState.Buffering() { Channel = ch };

                        Context.Get<TracksDownloadController>().DownloadChannel(ch);
                        Context.Get<TracksDownloadController>().onTrackDownloaded -= WaitForTrackDownload; // subscribed once, however often it fails
                        Context.Get<TracksDownloadController>().onTrackDownloaded += WaitForTrackDownload;

                        NotifyOnError(new ExceptionNoReserv());
                        return;
                    }

                    try
                    {
                        await stream.PrepareAsync();
                    }
                    catch(Exception e)
                    {
                        // If the reserve file fails to prepare, play stops here with the state
                        // left at Buffering.
                        NotifyOnError(e);
                        logs.Error(LOG_WHERE, e);
                        stream.Dispose();
                        return;
                    }

                }
                // Добавляем собыие проигрывания потока синхронно
                stream.onStartPlay += SyncStartPlay;
                // onPreEnd and onDownloadBreak both call StartPlay for the same channel, so
                // playback moves on to the next stream or reconnects. The old stream fades out
                // once the new one starts.
                stream.onPreEnd += (s) =>
                {
                    StartPlay(ch);
                };
                stream.onDownloadBreak += (s) =>
                {
                    StartPlay(ch);
                };
               
                // The stream is added before PlayStream, so SyncStartPlay, raised when it starts,
                // can tell it apart from the older streams it fades out.
                activeStreams.Add(stream);
                
                BassH.PlayStream(stream);
                
            }, cts.Token);
#pragma warning restore 4014
        }

        /// <summary>
        /// During an advert the channel is only recorded in PrevState; resumeAfterRols reads it
        /// when no stream is left to resume.
        /// </summary>
        public override void StartPlayAfterAdvert(Channel ch)
        {
            if (State is PlayerState.PlayingAdvert)
            {
                PrevState.Channel = ch;
                return;
            }

            StartPlay(ch);
        }
        
        public override void SetBassLevel(int bl)
        {
            // SyncStartPlay applies AppSettings.BassLevel to every new stream
            Context.Get<AppSettings>().BassLevel = bl;
            Context.Get<AppSettings>().Save();
            // BassH.Equalizer exists only after BassHelper.Init has run.
            BassH.Equalizer.SetBassLevel(bl);
        }

        /// <summary>
        /// Acts on download notifications only while still buffering the same channel. Any other
        /// notification is ignored, and the handler stays subscribed until one matches.
        /// </summary>
        private void WaitForTrackDownload(Channel ch, Track t)
        {
            if (State is PlayerState.Buffering && State.Channel.Equals(ch))
            {
                StartPlay(ch);
                Context.Get<TracksDownloadController>().onTrackDownloaded -= WaitForTrackDownload;
            }
        }

        private void SyncNextTrack(int handle, int channel, int data, IntPtr user)
        {
            logs.Debug(GetType().Name, "SyncNextTrack");
            StartPlay(State.Channel);
        }

        private void syncDownloadBreak(int handle, int channel, int data, IntPtr user)
        {
            State = new PlayerState.Stopped(State);
            logs.Error(GetType().Name, "Connection lost");
            StartPlay(State.Channel);
        }

        private void SyncStopPlay(int handle, int channel, int data, IntPtr user)
        {
            logs.Debug(GetType().Name, "Syncstop");
        }

        /// <summary>
        /// Raised when a stream starts playing. The online or reserve state is chosen from the
        /// stream's URL. A history item is logged only when the state has a Track, which StartPlay
        /// sets only for reserve tracks.
        /// </summary>
        private void SyncStartPlay(BassStream stream)
        {
            logs.Debug("BassPlayer", $"Starging play stream {stream.Stream} {stream.Url}");

            if (stream.Url.IsOnline())
            {
                State = new PlayerState.PlayingOnline(State);
            }
            else
            {
                State = new PlayerState.PlayingReserv(State);
            }

            PlaybackHistoryItem historyItem = null;
            
            if (State.Track != null)
            {
                historyItem = new PlaybackHistoryItem()
                {
                    channel = State.Channel.Id,
                    trackId = State.Track.Id
                };
            }

            logs.Info(LOG_WHERE, $"Starting play : {State.Channel.Name} : {State.Url}", historyItem);

            Properties.Settings.Default.Playing = true;
			Properties.Settings.Default.Save();

            // The channel id is saved so the constructor can pick this channel again on the next
            // launch.
            Context.Get<AppSettings>().LastChannelId = State.Channel.Id;                   
            Context.Get<AppSettings>().Save();

            if (PrevState is PlayerState.PlayingAdvert) // State is already the new stream's
            {
                rolsStack.Clear();
                advertStream?.Dispose();
            }

            // Fades in from half of MaxVolume up to MaxVolume over FadeInTime, 300 ms.
            stream.SetVolume(MaxVolume * 0.5f);
            stream.SlideVolume(MaxVolume, FadeInTime);

            // ToList takes a snapshot because streams are removed during the loop. Each older
            // stream is desynced, faded out over 2000 ms on its own thread and dropped from
            // activeStreams, leaving only the new one.
            foreach (var st in activeStreams.Where(bs => bs.Stream != stream.Stream).ToList())
            {
                st.DesyncStream();
                BassH.FadeOutChannel(st, 2000);
                activeStreams.Remove(st);
            }

            SetBassLevel(Context.Get<AppSettings>().BassLevel);
            if(reservDownloadTimer != null && !reservDownloadTimer.IsCancelled)
                reservDownloadTimer.Dispose();

            // The reserve-download timer is recreated at each stream start. ReservTimeout is
            // multiplied by 60*1000 from minutes into ms, so 30 gives 1,800,000.
            reservDownloadTimer = new ApiModel.Timer(BackgroundReserveDownload, 3000, Context.Get<ApiModulesRegistry>().Module<ConfigModule>().ReservTimeout * 60 * 1000);
        }

        /// <summary>
        /// A reserve stream kept during the advert is re-added, and its volume, slid to 0 by
        /// PlayRols, slides back to MaxVolume. Online streams were cleared, so the channel in
        /// PrevState is started afresh.
        /// </summary>
        private void resumeAfterRols()
        {
            if (activeStreams.Count > 0)
            {
                var stream = activeStreams.FirstOrDefault();
                BassH.PlayStream(stream);
                stream.SlideVolume(MaxVolume, FadeInTime);
                State = PrevState;
            }
            else
            {
                StartPlay(PrevState.Channel);
            }

        }
        // Проигрывание рольных песен
        private void playRol()
        {
            // An empty stack ends the advert break and hands back to the channel.
            if (!rolsStack.TryPop(out IRol rol))
            {
                resumeAfterRols();
                return;
            }

            // A missing rol file, like one that fails Prepare, is logged and skipped by recursing
            // to the next rol.
            if(!File.Exists(rol.LocalFileName))
            {
                logs.Error(LOG_WHERE, $"Advert/Rol file not found : {rol.LocalFileName}");
                playRol();
                return;
            }

            // Only one advert stream exists at a time; the previous one is freed before the next
            // is created.
            if (advertStream != null && !advertStream.Disposed) 
                advertStream.Dispose();
            
            advertStream = new BassStream(rol.LocalFileName);
            

            try
            {
                advertStream.Prepare();
            }
            catch(Exception e)
            {
                logs.Error(LOG_WHERE, e.Message);
                playRol();
                return;
            }

            object historyItem = null;

            if (rol is AdvertRol)
            {
                historyItem = new AdvertHistoryItem()
                {
                    advertRolId = (rol as AdvertRol).Id,
                };
            }

            if( rol is Track)
            {
                historyItem = new PlaybackHistoryItem()
                {
                    channel = string.Empty,
                    trackId = (rol as Track).Id,
                };
            }

            logs.Info(LOG_WHERE, $"Advert/Rol playing : {rol.LocalFileName}", historyItem );

            advertStream.SetVolume(AdvertVolume);
            BassH.PlayStream(advertStream);

            // When this rol stops, the next one is played, so the stack drains one rol per stream.
            advertStream.onStop += (s) =>
            {
                playRol();
            };
        }

        /// <summary>
        /// Timer callback that downloads reserve tracks for whichever channel is current when it
        /// fires.
        /// </summary>
        private void BackgroundReserveDownload()
        {
            Context.Get<TracksDownloadController>().DownloadChannel(State.Channel);
        }
    }
}
