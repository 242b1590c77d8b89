using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace PriraTor.WebApps.Indexing.ReadModel.SqlServer
{
    /// <summary>
    /// Projects into the SQL Server read model of the "apps:indexing:read:sqlServer" settings.
    /// </summary>
    public class SqlServerProjector : ReadProjector
    {
        private readonly DbContextOptions _options;

        public SqlServerProjector(IOptions<SqlServerOptions> options)
        {
            _options = new DbContextOptionsBuilder().UseSqlServer(options.Value.ConnectionString).Options;
        }

        protected override IndexingReadContext CreateContext() => new IndexingSqlServerReadContext(_options);
    }

    /// <summary>
    /// Creates the read model tables in the SQL Server database when they are missing.
    /// </summary>
    public class SqlServerReadBootstrap : IReadBootstrap
    {
        private readonly DbContextOptions _options;

        public SqlServerReadBootstrap(IOptions<SqlServerOptions> options)
        {
            _options = new DbContextOptionsBuilder().UseSqlServer(options.Value.ConnectionString).Options;
        }

        public async Task CreateOrUpgrade(CancellationToken cancellationToken)
        {
            using (var context = new IndexingSqlServerReadContext(_options))
            {
                await context.Database.EnsureCreatedAsync(cancellationToken);
            }
        }
    }
}
