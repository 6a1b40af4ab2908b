// Stand-in for MahApps.Metro (not served here): a plain WPF window, message dialogs shown with a
// MessageBox, and the dispatcher Invoke extension that VelraVel calls.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public static class DispatcherObjectExtensions
    {
        // Runs the action on the object's dispatcher thread.
        public static void Invoke(this DispatcherObject o, Action action)
        {
            o.Dispatcher.Invoke(action);
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            return window.Dispatcher.InvokeAsync(() =>
            {
                var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
                var answer = MessageBox.Show(window, message, title, buttons);
                return answer == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative;
            }).Task;
        }
    }
}
