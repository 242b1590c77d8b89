using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Serilog;

namespace PriraTor.WebApps.Indexing.Processing.PreProcessing
{
    /// <summary>
    /// Runs stage executions of this process in the background, each in a lifetime scope of its own,
    /// so that the command that starts one returns at once; a running execution can be cancelled
    /// by its key.
    /// </summary>
    public class LocalExecutionCoordinator
    {
        private readonly ILifetimeScope _root;
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _running = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        private readonly ILogger _logger = Log.ForContext<LocalExecutionCoordinator>();

        public LocalExecutionCoordinator(ILifetimeScope root)
        {
            _root = root;
        }

        public bool IsRunning(Guid key) => _running.ContainsKey(key);

        public void Run(Guid key, Func<ILifetimeScope, CancellationToken, Task> work)
        {
            var cancellation = new CancellationTokenSource();
            if (!_running.TryAdd(key, cancellation))
                throw new InvalidOperationException($"Execution {key} is already running");

            Task.Run(async () =>
            {
                try
                {
                    using (var scope = _root.BeginLifetimeScope())
                    {
                        await work(scope, cancellation.Token);
                    }
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                    _logger.Information("Execution {key} was cancelled", key);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Execution {key} failed", key);
                }
                finally
                {
                    _running.TryRemove(key, out _);
                    cancellation.Dispose();
                }
            });
        }

        /// <summary>
        /// False when nothing runs under the key.
        /// </summary>
        public bool Cancel(Guid key)
        {
            if (!_running.TryGetValue(key, out var cancellation))
                return false;

            cancellation.Cancel();
            return true;
        }
    }
}
