namespace System.Threading.Tasks
{
    /// <summary>
    /// Task 扩展
    /// </summary>
    static class TaskExtensions
    {
        /// <summary>
        /// 获取结果
        /// </summary>
        /// <param name="task"></param>
        /// <param name="continueOnCapturedContext"></param>
        public static void GetResult(this Task task, bool continueOnCapturedContext = false)
        {
            // Blocks until the task ends and rethrows its first exception unwrapped, where
            // Task.Wait would throw an AggregateException instead.
            task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 获取结果
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="task"></param>
        /// <param name="continueOnCapturedContext"></param>
        /// <returns></returns>
        public static TResult GetResult<TResult>(this Task<TResult> task, bool continueOnCapturedContext = false)
        {
            return task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().GetResult();
        }
    }
}
