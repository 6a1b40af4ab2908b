/*
 * Plays a video file that repeats. Play(BackgroundVideo) resolves the local path through
 * BackgroundVideoController. When the media ends, its position is reset to zero and playback
 * starts again.
 */
namespace VelraVel
{
    using System;
    using System.Windows;
    using ApiModel;

    /// <summary>
    /// Окно, в котором по кругу играет фоновое видео
    /// </summary>
    public partial class BackgroundVideoWindow : Window
    {
        public BackgroundVideoWindow()
        {
            InitializeComponent();
        }

        public void Play(string file)
        {
            _media.Source = new Uri(file);
            _media.Play();
        }

        public void Play(BackgroundVideo video)
        {
            Play((Application.Current as App).Context.Get<BackgroundVideoController>().BuildLocalFileName(video));
        }

        private void Media_Ended(object sender, RoutedEventArgs e)
        {
            // Rewinding before Play makes playback restart from the beginning instead of staying
            // at the end.
            _media.Position = TimeSpan.Zero;
            _media.Play();
        }
    }
}
