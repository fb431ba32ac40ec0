using System;
using System.Threading;
using System.Threading.Tasks;
using WelneVel.CommonUtils.Async;

namespace WelneVel.CommonUtils
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs work on the thread pool, then hands its result or its exception to completed on the
        /// caller's synchronization context (the UI thread when called from it).
        /// </summary>
        public static void DoAsync<T>(Func<T> work, Action<AsyncResult<T>> completed)
        {
            var scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            Task.Run(work).ContinueWith(task => completed(task.IsFaulted
                    ? new AsyncResult<T>(default, task.Exception.InnerException)
                    : new AsyncResult<T>(task.Result, null)),
                CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        /// <summary>
        /// The same for work without a result: completed sees only its exception, in Error.
        /// </summary>
        public static void DoAsync(Action work, Action<AsyncResult<object>> completed)
        {
            DoAsync<object>(() =>
            {
                work();
                return null;
            }, completed);
        }
    }
}
