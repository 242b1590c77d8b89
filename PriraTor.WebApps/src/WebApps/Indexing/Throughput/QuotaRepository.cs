/*
 * Stores indexing pools and charges in a SQLite file and opens a new connection for each call.
 * Migrate must run before the other methods because it creates both tables. UpdatePool upserts a
 * pool, relying on the unique (License, Expiry) pair. Charge records a processor id and increments
 * the pool's Used count in one transaction, relying on ProcessorId being the primary key. Expiry
 * dates are stored as ISO yyyy-MM-dd text, so ordering by the text column sorts them by date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using NodaTime;
using NodaTime.Text;

namespace PriraTor.WebApps.Indexing.Throughput
{
    /// <summary>
    /// The indexing throughput database (SQLite): one pool per licence and expiry, and one charge
    /// per processor run, so a run is never charged twice.
    /// </summary>
    public class QuotaRepository
    {
        private readonly string _connectionString;

        public QuotaRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task Migrate()
        {
            var builder = new SqliteConnectionStringBuilder(_connectionString);
            // SQLite can create the database file but not its folder, so the folder is made first.
            // A data source with no directory part leaves this empty, and the step is skipped.
            var directory = Path.GetDirectoryName(builder.DataSource);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            using (var connection = await open(CancellationToken.None))
            {
                var command = connection.CreateCommand();
                // Charges are keyed by ProcessorId alone, so a processor run is charged at most
                // once across all pools. IF NOT EXISTS lets Migrate run on every start.
                command.CommandText = @"
CREATE TABLE IF NOT EXISTS Pools (Id TEXT NOT NULL PRIMARY KEY, License TEXT NOT NULL, Expiry TEXT NOT NULL, Quota INTEGER NOT NULL, Used INTEGER NOT NULL,
    UNIQUE (License, Expiry));
CREATE TABLE IF NOT EXISTS Charges (ProcessorId TEXT NOT NULL PRIMARY KEY, PoolId TEXT NOT NULL, Timestamp TEXT NOT NULL);";
                await command.ExecuteNonQueryAsync();
            }
        }

        public async Task<IReadOnlyList<Pool>> GetPools(CancellationToken ct)
        {
            var pools = new List<Pool>();
            using (var connection = await open(ct))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Id, License, Expiry, Quota, Used FROM Pools ORDER BY Expiry";
                using (var reader = await command.ExecuteReaderAsync(ct))
                {
                    while (await reader.ReadAsync(ct))
                    {
                        // A malformed id or date throws and fails the whole read. Quota and Used
                        // come back as 64-bit integers and are narrowed to int.
                        pools.Add(new Pool(
                            Guid.Parse(reader.GetString(0)),
                            Guid.Parse(reader.GetString(1)),
                            LocalDatePattern.Iso.Parse(reader.GetString(2)).Value,
                            (int)reader.GetInt64(3),
                            (int)reader.GetInt64(4)));
                    }
                }
            }

            return pools;
        }

        /// <summary>
        /// Sets the quota of the pool of this licence and expiry, making the pool when it is new.
        /// </summary>
        public async Task UpdatePool(Guid license, LocalDate expiry, int quota, CancellationToken ct)
        {
            using (var connection = await open(ct))
            {
                var command = connection.CreateCommand();
                // The new id is used only when a row is inserted. On conflict, only Quota changes,
                // so the pool keeps its Id and its Used count.
                command.CommandText = @"INSERT INTO Pools (Id, License, Expiry, Quota, Used) VALUES (@id, @license, @expiry, @quota, 0)
ON CONFLICT (License, Expiry) DO UPDATE SET Quota = excluded.Quota";
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("D"));
                command.Parameters.AddWithValue("@license", license.ToString("D"));
                // The date is written with the same ISO pattern that GetPools parses, so equal
                // dates give equal text for the unique constraint.
                command.Parameters.AddWithValue("@expiry", LocalDatePattern.Iso.Format(expiry));
                command.Parameters.AddWithValue("@quota", quota);
                await command.ExecuteNonQueryAsync(ct);
            }
        }

        /// <summary>
        /// Charges one unit to the pool for the processor run; false when the run was charged
        /// before.
        /// </summary>
        public async Task<bool> Charge(Guid pool, Guid processorId, Instant timestamp, CancellationToken ct)
        {
            using (var connection = await open(ct))
            using (var transaction = connection.BeginTransaction())
            {
                var charge = connection.CreateCommand();
                charge.Transaction = transaction;
                charge.CommandText = "INSERT OR IGNORE INTO Charges (ProcessorId, PoolId, Timestamp) VALUES (@processor, @pool, @timestamp)";
                charge.Parameters.AddWithValue("@processor", processorId.ToString("D"));
                charge.Parameters.AddWithValue("@pool", pool.ToString("D"));
                charge.Parameters.AddWithValue("@timestamp", InstantPattern.ExtendedIso.Format(timestamp));
                // No row inserted means this ProcessorId was already charged; the rollback leaves
                // Used unchanged.
                if (await charge.ExecuteNonQueryAsync(ct) == 0)
                {
                    transaction.Rollback();
                    return false;
                }

                var use = connection.CreateCommand();
                use.Transaction = transaction;
                use.CommandText = "UPDATE Pools SET Used = Used + 1 WHERE Id = @pool";
                use.Parameters.AddWithValue("@pool", pool.ToString("D"));
                await use.ExecuteNonQueryAsync(ct);
                transaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// The caller owns the opened connection and disposes it.
        /// </summary>
        private async Task<SqliteConnection> open(CancellationToken ct)
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync(ct);
            return connection;
        }
    }
}
