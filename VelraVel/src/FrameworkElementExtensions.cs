/*
 * Detects a press held for a given time. The returned task becomes true if the DispatcherTimer
 * ticks before the left mouse button is released on the element, and false if the release comes
 * first. Whichever event fires first unhooks the handler and stops the timer.
 */
namespace VelraVel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    
    public static class FrameworkElementExtensions
    {
        public static Task<bool> TouchHold(this FrameworkElement element, TimeSpan duration)
        {
            var timer = new DispatcherTimer();
            var task = new TaskCompletionSource<bool>();

            timer.Interval = duration;

            // Declared as null first so that the delegate can unsubscribe itself.
            MouseButtonEventHandler touchUpHandler = null;
            touchUpHandler = delegate
            {
                element.PreviewMouseLeftButtonUp -= touchUpHandler;
                timer.Stop();

                if (!task.Task.IsCompleted)
                    task.SetResult(false);
            };

            element.PreviewMouseLeftButtonUp += touchUpHandler;

            timer.Tick += delegate
            {
                element.PreviewMouseLeftButtonUp -= touchUpHandler;

                timer.Stop();
                task.SetResult(true);
            };

            timer.Start();

            return task.Task;
        }
    }
}
