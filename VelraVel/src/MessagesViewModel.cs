/*
 * Shows the messages stored in MessagesModule and adds new ones. Sending appends a message marked
 * Created with the current UTC time, saves the module through the registry and clears the input.
 * The save raises OnModuleUpdate, and the handler here refreshes Messages with a new array copy of
 * the list.
 */
namespace VelraVel
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using ApiModel;

    /// <summary>
    /// Сообщения поддержки; новое сообщение уходит на сервер при следующем обмене (put_messages)
    /// </summary>
    public class MessagesViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Message[] messages;
        public Message[] Messages
        {
            get { return messages; }
            set { if (Object.Equals(messages, value)) return; messages = value; OnPropertyChanged("Messages"); }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set { if (String.Equals(text, value)) return; text = value; OnPropertyChanged("Text"); }
        }

        public ICommand SendCommand { get; private set; }

        private ApplicationContext context = (Application.Current as App).Context;

        public MessagesViewModel()
        {
            var registry = context.Get<ApiModulesRegistry>();
            SendCommand = new RelayCommand((o) =>
            {
                if (String.IsNullOrWhiteSpace(Text))
                    return;
                var module = registry.Module<MessagesModule>();
                // The module's list is changed in place before SaveModule, so the instance held by
                // the registry is the one that gets saved.
                module.Objects.Add(new Message { Text = Text, DateTimeUtc = DateTime.UtcNow, Created = true });
                registry.SaveModule(module);
                // Clearing Text after the save means a failed save leaves the typed text in place.
                Text = "";
            });
            registry.OnModuleUpdate += m =>
            {
                if (m is MessagesModule)
                    Messages = (m as MessagesModule).Objects.ToArray();
            };
            // Initial fill. Later refreshes come only from OnModuleUpdate.
            Messages = registry.Module<MessagesModule>().Objects.ToArray();
        }
    }
}
