/*
 * Periodic callback runner built on a CancellationTokenSource. After dueTime milliseconds the
 * callback runs repeatedly, with period-millisecond pauses between runs, until the token is
 * cancelled; Dispose only requests that cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ApiModel
{
    public delegate void TimerCallback();
    
    public sealed class Timer : CancellationTokenSource, IDisposable
    {
        public bool IsCancelled
        {
            get
            {
                return t.IsCanceled;
            }
        }


        public Timer(TimerCallback callback, int dueTime, int period)
        {
            // OnlyOnRanToCompletion means that cancelling before dueTime skips the loop entirely.
            // Each pause starts after the callback returns, so with dueTime 1000, period 500 and a
            // 100 ms callback, runs start near 1000, 1600 and 2200 ms.
            t = Task.Delay(dueTime, Token)
                .ContinueWith((t, s) =>
                {
                    while (!Token.IsCancellationRequested)
                    {
                        callback();

                        try
                        {
                            Task.Delay(period, Token).Wait();
                        }
                        catch (AggregateException)
                        {
                            break;
                        }
                    }
                },
                   callback, CancellationToken.None,
                   TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                   TaskScheduler.Default);
        }

        Task t;

        public new void Dispose()
        {
            Cancel();
        }
    }
}
