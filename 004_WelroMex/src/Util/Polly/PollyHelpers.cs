using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace WelroMex.Util.Polly
{
    public static class PollyHelpers
    {
        /// <summary>
        /// Polls until <paramref name="retryWhen"/> no longer holds for the result, waiting
        /// <paramref name="delay"/>(attempt) between polls; answers the last result. Past
        /// <paramref name="timeout"/> the wait ends with a TimeoutRejectedException.
        /// </summary>
        public static Task<T> PollWithTimeout<T>(
            Func<CancellationToken, Task<T>> poll,
            Func<T, bool> retryWhen,
            TimeSpan timeout,
            Func<int, TimeSpan> delay,
            CancellationToken cancellationToken,
            Action<T, int, TimeSpan> onRetry = null)
        {
            var retry = Policy
                .HandleResult(retryWhen)
                .WaitAndRetryForeverAsync(
                    delay,
                    (outcome, attempt, wait) => onRetry?.Invoke(outcome.Result, attempt, wait));

            return Policy
                .TimeoutAsync(timeout)
                .WrapAsync(retry)
                .ExecuteAsync(poll, cancellationToken);
        }
    }
}
