/*
 * Defines the first migration, tagged with id 000000000000. Its Run only writes one debug log and
 * returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Migrations.Runners;
using Serilog;

namespace PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations.Runners
{
    [Migration(Migrations._000000000000_InitialMigration, null, "Initial migration")]
    public class _000000000000_InitialMigration : MigrationRunnerBase
    {
        private readonly ILogger _logger;

        public _000000000000_InitialMigration(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The cancellation token is not checked, since nothing here can be cancelled.
        /// </summary>
        public override Task Run(CancellationToken ct)
        {
            _logger.Debug("Initial migration. Placeholder to bootstrap version persistence");
            return Task.CompletedTask;
        }
    }
}
