// Stand-in for AsyncAwaitBestPractices' SafeFireAndForget (the package is not served here).
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Runs the task without awaiting it at the call site; an exception goes to onException
        /// instead of being lost or crashing the process.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null,
            bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception e) when (onException != null)
            {
                onException(e);
            }
        }
    }
}
