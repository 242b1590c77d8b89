/*
 * Walks a linked chain of migrations. Each runner's MigrationAttribute names the id it follows,
 * and Run picks the one runner whose PreviousId equals the current recorded version, runs it,
 * records its id and repeats until it reaches the target. The version store is both the starting
 * point and the checkpoint, so a run stopped part-way resumes after the last finished step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.Migrations.Runners
{
    /// <summary>
    /// Runs the chain of migrations that follow the recorded version, one after another, up to a target
    /// id, recording each id once its runner has finished.
    /// </summary>
    public class Migrator
    {
        private readonly IMigrationVersionResolver _versionResolver;
        private readonly IReadOnlyCollection<MigrationRunnerBase> _runners;
        private readonly ILogger _logger = Log.ForContext<Migrator>();

        public Migrator(IMigrationVersionResolver versionResolver, IEnumerable<MigrationRunnerBase> runners)
        {
            _versionResolver = versionResolver;
            _runners = runners.ToList();
        }

        public async Task Run(string targetVersion, CancellationToken ct)
        {
            var current = _versionResolver.CurrentVersion();
            _logger.Information("Migrating from {current} to {target}", current ?? "(none)", targetVersion);

            // If current and target are equal, nothing runs; this includes both being null.
            while (current != targetVersion)
            {
                ct.ThrowIfCancellationRequested();
                // Example: current null, A following null, B following A, target B: A runs and is
                // stored, then B runs and is stored. Two runners following the same id make
                // SingleOrDefault throw, and a target off the chain throws once no runner follows.
                var next = _runners.SingleOrDefault(runner => attributeOf(runner).PreviousId == current)
                           ?? throw new InvalidOperationException($"No migration follows {current ?? "(none)"} on the way to {targetVersion}");
                var migration = attributeOf(next);

                _logger.Information("Running migration {id}: {description}", migration.Id, migration.Description);
                await next.Run(ct);
                // Recorded only after the runner completes, so a failed or cancelled runner leaves
                // the previous id, and that runner runs again next time.
                _versionResolver.Update(migration.Id);
                current = migration.Id;
            }
        }

        private static MigrationAttribute attributeOf(MigrationRunnerBase runner)
        {
            return runner.GetType().GetCustomAttribute<MigrationAttribute>()
                   ?? throw new InvalidOperationException($"{runner.GetType()} has no Migration attribute");
        }
    }
}
