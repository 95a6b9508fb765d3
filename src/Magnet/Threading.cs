using System.Threading.Tasks;

namespace Magnet.Utilities.Threading
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on unawaited; a fault is observed and dropped.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
