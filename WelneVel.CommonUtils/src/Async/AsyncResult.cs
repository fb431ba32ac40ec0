using System;

namespace WelneVel.CommonUtils.Async
{
    /// <summary>
    /// Outcome of AsyncHelper.DoAsync: the work's result, or the exception it threw.
    /// </summary>
    public class AsyncResult<T>
    {
        public AsyncResult(T result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public T Result { get; }

        public Exception Error { get; }
    }
}
