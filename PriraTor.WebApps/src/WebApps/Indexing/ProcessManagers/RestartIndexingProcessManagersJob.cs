using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using Quartz;

namespace PriraTor.WebApps.Indexing.ProcessManagers
{
    /// <summary>
    /// Rebuilds the process manager states from the event store when their storage is empty.
    /// </summary>
    [DisallowConcurrentExecution]
    public class RestartIndexingProcessManagersJob : IJob
    {
        private readonly ProcessManagerReplay _replay;

        public RestartIndexingProcessManagersJob(ProcessManagerReplay replay)
        {
            _replay = replay;
        }

        public Task Execute(IJobExecutionContext context) => _replay.Replay(context.CancellationToken);
    }
}
