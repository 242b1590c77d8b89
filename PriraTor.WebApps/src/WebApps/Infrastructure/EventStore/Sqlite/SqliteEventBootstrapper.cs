/*
 * Makes sure the SQLite file's folder and the EventProviders and Events tables exist. It uses IF
 * NOT EXISTS, so a repeated run on a ready database changes nothing. It also leaves an existing
 * table with other columns as it is.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.WebApps.Infrastructure.EventStore.Sqlite
{
    /// <summary>
    /// Creates the event tables in the SQLite file when they are missing.
    /// </summary>
    public class SqliteEventBootstrapper : IEventBootstrapper
    {
        private readonly string _dbFile;

        public SqliteEventBootstrapper(string dbFile)
        {
            _dbFile = dbFile;
        }

        public async Task CreateOrUpgrade(CancellationToken ct)
        {
            // CreateDirectory does nothing when the folder is already there; opening the
            // connection can create the file, but not missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(_dbFile));
            using (var connection = new SqliteConnection($"Data Source={_dbFile}"))
            {
                await connection.OpenAsync(ct);
                var command = connection.CreateCommand();
                // Sequence gives every event one order across all providers. UNIQUE
                // (EventProviderId, Version) makes a second event with the same version for one
                // provider fail, and Id UNIQUE rejects a repeated event id.
                command.CommandText = @"
CREATE TABLE IF NOT EXISTS EventProviders (Id TEXT NOT NULL PRIMARY KEY, Type TEXT NOT NULL, Version INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS Events (Sequence INTEGER PRIMARY KEY AUTOINCREMENT, Id TEXT NOT NULL UNIQUE, EventProviderId TEXT NOT NULL,
    Version INTEGER NOT NULL, Type TEXT NOT NULL, Data TEXT NOT NULL, Timestamp TEXT NOT NULL, CorrelationId TEXT,
    UNIQUE (EventProviderId, Version));";
                await command.ExecuteNonQueryAsync(ct);
            }
        }
    }
}
