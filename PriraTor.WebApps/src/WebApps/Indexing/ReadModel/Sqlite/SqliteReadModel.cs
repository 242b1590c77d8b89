using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.Indexing.ReadModel.Sqlite
{
    /// <summary>
    /// Projects into the SQLite read model named by the connection string.
    /// </summary>
    public class SqliteProjector : ReadProjector
    {
        private readonly DbContextOptions _options;

        public SqliteProjector(string connectionString)
        {
            _options = new DbContextOptionsBuilder().UseSqlite(connectionString).Options;
        }

        protected override IndexingReadContext CreateContext() => new IndexingSqliteReadContext(_options);
    }

    /// <summary>
    /// Creates the SQLite read model file and its tables when they are missing.
    /// </summary>
    public class SqliteReadBootstrap : IReadBootstrap
    {
        private readonly string _dbFile;

        public SqliteReadBootstrap(string dbFile)
        {
            _dbFile = dbFile;
        }

        public async Task CreateOrUpgrade(CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_dbFile));
            var options = new DbContextOptionsBuilder().UseSqlite($"Data Source={_dbFile};").Options;
            using (var context = new IndexingSqliteReadContext(options))
            {
                await context.Database.EnsureCreatedAsync(cancellationToken);
            }
        }
    }
}
