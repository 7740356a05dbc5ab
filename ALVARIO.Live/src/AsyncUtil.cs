/*
 * Runs an async delegate to completion and blocks the calling thread until it finishes. The
 * non-generic overload discards the result and the generic overload returns it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Live
{
    public static class AsyncUtil
    {
        /// <summary>
        /// Default scheduler and no cancellation. The delegate starts on a thread-pool thread, so
        /// its awaits do not resume on the blocked caller's synchronization context, which would
        /// otherwise deadlock a UI thread.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new
          TaskFactory(CancellationToken.None,
                      TaskCreationOptions.None,
                      TaskContinuationOptions.None,
                      TaskScheduler.Default);

        /// <summary>
        /// Executes an async Task method which has a void return value synchronously
        /// USAGE: AsyncUtil.RunSync(() => AsyncMethod());
        /// </summary>
        /// <param name="task">Task method to execute</param>
        public static void RunSync(Func<Task> task)
        {
            // StartNew returns Task<Task>, and Unwrap yields the inner task. GetResult rethrows
            // the original exception rather than wrapping it in an AggregateException.
            _taskFactory
                .StartNew(task)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Executes an async Task method which has a TResult return type synchronously
        /// USAGE: T result = AsyncUtil.RunSync(() => AsyncMethod<T>());
        /// </summary>
        /// <typeparam name="TResult">Return Type</typeparam>
        /// <param name="task">Task method to execute</param>
        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return _taskFactory
                .StartNew(task)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }
    }
}
