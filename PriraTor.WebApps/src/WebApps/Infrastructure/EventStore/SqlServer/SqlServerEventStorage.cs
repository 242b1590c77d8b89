/*
 * Gives the shared DbEventStorage base a SQL Server connection built from the configured
 * connection string, and SQL Server's form of the paging clause.
 */
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Extensions.Options;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Infrastructure.EventStore.SqlServer
{
    public class SqlServerEventStorageOptions
    {
        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// Event storage in a SQL Server database made by <see cref="SqlServerEventBootstrapper"/>.
    /// </summary>
    public class SqlServerEventStorage<TEvent> : DbEventStorage<TEvent> where TEvent : IDomainEvent
    {
        private readonly string _connectionString;

        public SqlServerEventStorage(IOptions<SqlServerEventStorageOptions> options)
        {
            // The connection string is read once, here, and every connection made later uses this
            // copy.
            _connectionString = options.Value.ConnectionString;
        }

        protected override DbConnection CreateConnection() => new SqlConnection(_connectionString);

        /// <summary>
        /// SQL Server accepts OFFSET/FETCH only after an ORDER BY, so orderedSelect must already
        /// end with one; with skip 20 and take 10 it returns rows 21 to 30.
        /// </summary>
        protected override string Page(string orderedSelect) => orderedSelect + " OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY";
    }
}
