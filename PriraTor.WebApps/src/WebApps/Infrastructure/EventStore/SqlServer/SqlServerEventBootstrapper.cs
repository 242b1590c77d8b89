/*
 * Creates the SQL Server tables that DbEventStorage uses, each only when it is missing, so the
 * method can run on every start; existing tables are not altered. Sequence is an identity column
 * that gives the global save order, which paging and "since" queries rely on. Event ids are
 * unique, and (EventProviderId, Version) is unique per aggregate.
 */
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.WebApps.Infrastructure.EventStore.SqlServer
{
    /// <summary>
    /// Creates the event tables in the SQL Server database when they are missing.
    /// </summary>
    public class SqlServerEventBootstrapper : IEventBootstrapper
    {
        private readonly string _connectionString;

        public SqlServerEventBootstrapper(IOptions<SqlServerEventStorageOptions> options)
        {
            _connectionString = options.Value.ConnectionString;
        }

        public async Task CreateOrUpgrade(CancellationToken ct)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(ct);
                var command = connection.CreateCommand();
                // NVARCHAR(36) fits a GUID's hyphenated text form, which the storage writes for
                // ids and correlation ids.
                command.CommandText = @"
IF OBJECT_ID('EventProviders') IS NULL
    CREATE TABLE EventProviders (Id NVARCHAR(36) NOT NULL PRIMARY KEY, Type NVARCHAR(400) NOT NULL, Version INT NOT NULL);
IF OBJECT_ID('Events') IS NULL
    CREATE TABLE Events (Sequence BIGINT IDENTITY(1,1) PRIMARY KEY, Id NVARCHAR(36) NOT NULL UNIQUE, EventProviderId NVARCHAR(36) NOT NULL,
        Version INT NOT NULL, Type NVARCHAR(400) NOT NULL, Data NVARCHAR(MAX) NOT NULL, Timestamp NVARCHAR(40) NOT NULL, CorrelationId NVARCHAR(36),
        CONSTRAINT UQ_Events_Provider_Version UNIQUE (EventProviderId, Version));";
                await command.ExecuteNonQueryAsync(ct);
            }
        }
    }
}
