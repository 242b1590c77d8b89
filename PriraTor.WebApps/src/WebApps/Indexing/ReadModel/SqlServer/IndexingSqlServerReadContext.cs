using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.Indexing.ReadModel.SqlServer
{
    /// <summary>
    /// The read model in a SQL Server database.
    /// </summary>
    public class IndexingSqlServerReadContext : IndexingReadContext
    {
        public IndexingSqlServerReadContext(DbContextOptions options) : base(options)
        {
        }
    }

    /// <summary>
    /// The "apps:indexing:read:sqlServer" settings.
    /// </summary>
    public class SqlServerOptions
    {
        public string ConnectionString { get; set; }
    }
}
