/*
 * Awaits a WaitHandle without blocking a thread. The result is true when the handle is signalled
 * and false when the timeout passes first; the task is canceled when the token fires.
 */
using System.Threading;
using System.Threading.Tasks;

namespace VALRAVIA.RIS.Sdk.ResponseHandling
{
    public static class WaitHandleExtensions
    {
        public static async Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            RegisteredWaitHandle registeredHandle = null;
            CancellationTokenRegistration tokenRegistration = default;
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                // executeOnlyOnce is true, so the callback runs once. The finally block
                // unregisters both the wait and the token callback on every exit.
                registeredHandle = ThreadPool.RegisterWaitForSingleObject(
                    handle,
                    (state, timedOut) => ((TaskCompletionSource<bool>) state).TrySetResult(!timedOut),
                    tcs,
                    millisecondsTimeout,
                    true);

                tokenRegistration = cancellationToken.Register(
                    state => ((TaskCompletionSource<bool>) state).TrySetCanceled(),
                    tcs);

                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                registeredHandle?.Unregister(null);
                tokenRegistration.Dispose();
            }
        }
    }
}
