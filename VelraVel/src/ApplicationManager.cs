/*
 * Exits or restarts the WPF application; each method queues its work on the UI dispatcher with
 * BeginInvoke and returns at once, and exit pauses playback before shutting down.
 */
namespace VelraVel
{
    using ApiModel;
    using System;
    using System.Windows;

    public class ApplicationManager : IApplicationManager
    {
        public ApplicationManager(){}

        public void exit() 
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
				(Application.Current as App).Context.Get<AudioPlayer>().PausePlay();
				(Application.Current as App).Context.Get<Logs>().Info("Application", "Exit");
                (Application.Current as App).Shutdown();
            }));
        }

        public void restart()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            {
                // The mutex is closed before a new process of the same executable starts, and only
                // then does this instance shut down.
                App.mutex.Close();
				(Application.Current as App).Context.Get<Logs>().Info("Application", "Restart");
				System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                (Application.Current as App).Shutdown();
            }));
        }
    }
}
