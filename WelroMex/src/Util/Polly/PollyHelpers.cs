using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace WelroMex.Util.Polly
{
    public static class PollyHelpers
    {
        /// <summary>
        /// Runs the action again, after the delay for each attempt, for as long as the condition holds on
        /// its result, and returns the first result for which it does not. Past the timeout a
        /// <see cref="global::Polly.Timeout.TimeoutRejectedException"/> is thrown.
        /// </summary>
        public static Task<T> PollWithTimeout<T>(
            Func<CancellationToken, Task<T>> action,
            Func<T, bool> retryWhile,
            TimeSpan timeout,
            Func<int, TimeSpan> delay,
            CancellationToken cancellationToken,
            Action<T, int, TimeSpan> onRetry = null)
        {
            var retry = Policy
                .HandleResult(retryWhile)
                .WaitAndRetryForeverAsync(
                    (attempt, outcome, context) => delay(attempt),
                    (outcome, attempt, wait, context) =>
                    {
                        onRetry?.Invoke(outcome.Result, attempt, wait);
                        return Task.CompletedTask;
                    });

            return Policy.TimeoutAsync(timeout).WrapAsync(retry).ExecuteAsync(action, cancellationToken);
        }
    }
}
