/*
 * Creates the Pools and Captures tables and the per-device index of the capture throughput
 * database when they are absent.
 */
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace PriraTor.WebApps.Capture.Throughput
{
    /// <summary>
    /// Creates the tables of the capture throughput database (pools and the captures charged to
    /// them) when they are missing.
    /// </summary>
    public class Bootstrap
    {
        private readonly string _connectionString;

        public Bootstrap(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task CreateOrUpgradeDb()
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                await connection.OpenAsync();
                var command = connection.CreateCommand();
                // Every statement uses IF NOT EXISTS, so this can run at each start and leaves
                // tables that are already present as they are. UNIQUE (License, Expiry) is the
                // conflict target of the upsert in ThroughputRepository.UpdatePool, and the index
                // on (Device, Timestamp) serves the per-device MAX in LastCaptures.
                command.CommandText = @"
CREATE TABLE IF NOT EXISTS Pools (Id TEXT NOT NULL PRIMARY KEY, License TEXT NOT NULL, Expiry TEXT NOT NULL,
    Quota INTEGER NOT NULL, Consumed INTEGER NOT NULL DEFAULT 0, UNIQUE (License, Expiry));
CREATE TABLE IF NOT EXISTS Captures (Sequence INTEGER PRIMARY KEY AUTOINCREMENT, Pool TEXT NOT NULL REFERENCES Pools (Id),
    Device TEXT NOT NULL, File TEXT NOT NULL, Name TEXT, User TEXT, Timestamp TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS Captures_Device ON Captures (Device, Timestamp);";
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
