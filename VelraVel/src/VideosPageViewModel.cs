/*
 * Builds the list of background videos for the videos page. The first entry is always a synthetic
 * "manual file" item, followed by one VideoItem per video in the controller. Selecting the manual
 * item opens a file dialog and plays the chosen file. Selecting any other item starts a controller
 * download, whose progress and completion events update the matching VideoItem and then play the
 * video. VideoItem wraps a video with download flags and a percentage, and re-derives "downloaded"
 * from the local file's existence.
 */
using ApiModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace VelraVel
{
    /// <summary>
    /// ViewModel содежрит список видосов и плеер.
    /// </summary>
    public class VideosPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The sentinel id marks the synthetic manual-choice item. It must not collide with a real
        /// video's id, or that video would open the file dialog instead of downloading.
        /// </summary>
        private static int VIDEO_ITEM_MANUAL_FILE = -1; //Если Id == VIDEO_ITEM_MANUAL_FILE, то файл выбирается вручную.

        private BackgroundVideoController videoController;

        // Event PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private VideoItem[] videos;
        /// <summary>
        /// Список видосов для показа на странице.
        /// </summary>
        public VideoItem[] Videos
        {
            get { return videos; }
            set { if (Object.Equals(videos, value)) return; videos = value; OnPropertyChanged("Videos"); }
        }

        private ApplicationContext context = (Application.Current as App).Context;

        private ICommand videoSelectCommand;
        public ICommand VideoSelectCommand
        {
            get { return videoSelectCommand; }
            internal set
            {
                if (Object.Equals(videoSelectCommand, value)) return;
                videoSelectCommand = value;
                OnPropertyChanged("VideoSelectCommand");
            }
        }


        /// <summary>
        /// Lazily created. A new window is made and shown whenever there is none yet or the
        /// previous one is no longer visible, so closing the player window is recovered from on the
        /// next play.
        /// </summary>
        private BackgroundVideoWindow _bgVideoWindow;
        public BackgroundVideoWindow BGVideoWindow
        {
            get
            {
                if (_bgVideoWindow == null || !_bgVideoWindow.IsVisible)
                {
                    _bgVideoWindow = new BackgroundVideoWindow();
                    _bgVideoWindow.Show();
                }
                return _bgVideoWindow;
            }
        }

        public VideosPageViewModel()
        {
            videoController = context.Get<BackgroundVideoController>();
            VideoSelectCommand = new RelayCommand<VideoItem>(
                async (VideoItem vi) =>
                {
                    // The manual item is recognised by its id alone, not by its position in the
                    // list.
                    if (vi.Video.Id == VIDEO_ITEM_MANUAL_FILE)                         //Ручной выбор файла.
                    {
                        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                        dialog.Filter = "Видео файл|*.mkv;*.mp4|Все файлы (*.*)|*.*";

                        // The dialog runs through a dispatcher callback, and its nullable result
                        // is carried back via a TaskCompletionSource. Only an explicit true (a
                        // file confirmed) leads to playback. Cancel gives false and plays nothing.
                        var dialogCompletion = new TaskCompletionSource<bool?>();
                        await System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            dialogCompletion.SetResult(dialog.ShowDialog());
                        }));

                        bool? result = await dialogCompletion.Task;

                        if (result == true)
                        {
                            BGVideoWindow.Play(dialog.FileName);
                        }
                    }
                    else
                    {
                        // Marked as downloading before the request so the UI reflects the download
                        // right away. The completion handler clears the flag.
                        vi.isDowloading = true;
                        videoController.Download(vi.Video);
                    }
                }
            );

            List<VideoItem> l = new List<VideoItem>();
            // Always placed first, ahead of the controller's videos. It has an empty image URL,
            // and its label and description are fixed strings.
            VideoItem viOwn = new VideoItem(new BackgroundVideo() { Id = VIDEO_ITEM_MANUAL_FILE, Name = "Выбрать файл", Description = "Любой файл для фонового видео", ImageURL = "" }, videoController);
            l.Add(viOwn);
            foreach (BackgroundVideo v in videoController.Videos)
            {
                l.Add(new VideoItem(v, videoController));
            }
            // Built once in the constructor. Videos added to the controller later are not listed
            // until a new view model is made.
            Videos = l.ToArray();

            // Items are matched by == against the same BackgroundVideo objects taken from
            // videoController.Videos. Only this view model's item that is downloading the video
            // reacts; the events of other view models' downloads, or of videos that a later
            // exchange replaced, are ignored.
            videoController.OnDownloadProgress += (v, p) =>
            {
                VideoItem vi = Videos.FirstOrDefault(v2 => v2.Video == v && v2.isDowloading);
                if (vi == null) return;
                vi.Percent = p;
            };
            videoController.OnDownloadComplete += v =>
            {
                // On completion, the flag is cleared, which also refreshes isDownloaded. The video
                // then plays in the background window, which is recreated if it was closed.
                VideoItem vi = Videos.FirstOrDefault(v2 => v2.Video == v && v2.isDowloading);
                if (vi == null) return;
                vi.isDowloading = false;
                BGVideoWindow.Play(vi.Video);
            };
        }
    }

    /// <summary>
    /// Класс-помощник, расширяющий класс BackgroundVideo данными томо скаченности/выбранности видоса.
    /// </summary>
    public class VideoItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to build the local file path for isDownloaded.
        /// </summary>
        private BackgroundVideoController controller;

        public VideoItem(BackgroundVideo v, BackgroundVideoController c)
        {
            Video = v;
            controller = c;
        }

        // Event PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Changing the video raises isDownloaded too, since that value depends on the video's
        /// local file path.
        /// </summary>
        private BackgroundVideo video;
        public BackgroundVideo Video
        {
            get { return video; }
            set
            {
                if (Object.Equals(video, value)) return; video = value;
                OnPropertyChanged("isDownloaded");
                OnPropertyChanged("Video");
            }
        }

        private bool _isDownloading;
        /// <summary>
        /// Файл скачивается в настоящий момент.
        /// </summary>
        public bool isDowloading
        {
            get { return _isDownloading; }
            set
            {
                if (_isDownloading == value) return;
                _isDownloading = value;
                OnPropertyChanged("isDowloading");
                OnPropertyChanged("isDownloaded");
            }
        }

        /// <summary>
        /// Скачан ли файл.
        /// </summary>
        public bool isDownloaded { get { return System.IO.File.Exists(controller.BuildLocalFileName(Video)); } }

        private int _percent;
        /// <summary>
        /// На сколько процентов файл скачан.
        /// </summary>
        public int Percent
        {
            get { return _percent; }
            set
            {
                if (_percent == value) return;
                _percent = value;
                OnPropertyChanged("Percent");
                if (!isDowloading) //на всякий случай
                    isDowloading = true;
            }
        }
    }
}
