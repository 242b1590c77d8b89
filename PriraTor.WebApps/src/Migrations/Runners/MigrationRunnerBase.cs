using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Migrations.Runners
{
    /// <summary>
    /// One migration step; the class carries a <see cref="MigrationAttribute"/>.
    /// </summary>
    public abstract class MigrationRunnerBase
    {
        public abstract Task Run(CancellationToken ct);
    }
}
