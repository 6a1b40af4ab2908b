/*
 * Builds the channel list from the playlist and mix modules, with playlists first. It rebuilds the
 * list whenever either module is saved through the registry. Selecting a channel starts it after
 * an advert. A channel without access throws ChannelBlockedException, whose message is shown in a
 * dialog over the main window.
 */
namespace VelraVel
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using ApiModel;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;

    /// <summary>
    /// Каналы плейлиста и миксы; выбранный канал начинает играть
    /// </summary>
    public class ChannelsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Channel[] channels;
        public Channel[] Channels
        {
            get { return channels; }
            // Object.Equals on arrays compares references, so each rebuilt array raises
            // PropertyChanged.
            set { if (Object.Equals(channels, value)) return; channels = value; OnPropertyChanged("Channels"); }
        }

        public ICommand ChannelSelectCommand { get; private set; }

        private ApplicationContext context = (Application.Current as App).Context;

        public ChannelsViewModel()
        {
            ChannelSelectCommand = new RelayCommand<Channel>((ch) =>
            {
                try
                {
                    if (!ch.Access)
                        throw new ChannelBlockedException(ch);
                    context.Get<AudioPlayer>().StartPlayAfterAdvert(ch);
                }
                catch (ChannelBlockedException e)
                {
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, Application.Current.Resources["Error"].ToString(), e.Message);
                }
            });
            // Module events are raised synchronously, so this handler runs on whatever thread
            // called SaveModule.
            context.Get<ApiModulesRegistry>().OnModuleUpdate += m =>
            {
                if (m is PlaylistModule || m is MixModule)
                    LoadChannels();
            };
            LoadChannels();
        }

        private void LoadChannels()
        {
            var registry = context.Get<ApiModulesRegistry>();
            // Concat<Channel> treats both module lists as channels so they share one array.
            // Example: 3 playlists and 2 mixes give 5 channels, playlists first.
            Channels = registry.Module<PlaylistModule>().Objects.Concat<Channel>(registry.Module<MixModule>().Objects).ToArray();
        }
    }
}
