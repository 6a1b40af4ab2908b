// Stand-in for ParallelExtensionsExtras (not served here): a task scheduler that runs at most the
// given number of tasks at once, on top of ConcurrentExclusiveSchedulerPair.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Threading.Tasks.Schedulers
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly ConcurrentExclusiveSchedulerPair pair;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            pair = new ConcurrentExclusiveSchedulerPair(Default, maxDegreeOfParallelism);
        }

        protected override void QueueTask(Task task)
        {
            Task.Factory.StartNew(() => TryExecuteTask(task), CancellationToken.None, TaskCreationOptions.None, pair.ConcurrentScheduler);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }
    }
}
