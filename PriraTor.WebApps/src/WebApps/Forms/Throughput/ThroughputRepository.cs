/*
 * Keeps pools and charges in a SQLite database. Pools holds one row per licence and expiry with
 * its quota and used count, and Charges holds one row per submission naming the pool it used.
 * Migrate must run before the other methods, because it creates the tables, and each method opens
 * and disposes its own connection. QuotaFacade reads the pools through GetPools and calls Charge
 * on each unexpired pool with quota left, earliest expiry first, until one accepts the submission.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using NodaTime;
using NodaTime.Text;
using PriraTor.WebApps.Forms.Throughput.Queries;

namespace PriraTor.WebApps.Forms.Throughput
{
    /// <summary>
    /// The pools of form submissions, one per licence and expiry, and the submissions charged to them.
    /// </summary>
    public interface IThroughputRepository
    {
        Task Migrate();

        Task<IReadOnlyList<IPoolSummary>> GetPools(CancellationToken cancellationToken);

        /// <summary>
        /// Sets the quota of the pool of this licence and expiry, creating the pool when it is new.
        /// </summary>
        Task UpdatePool(Guid license, LocalDate expiry, int quota, CancellationToken cancellationToken);

        /// <summary>
        /// Charges the submission to the pool, once; false when the pool has no quota left.
        /// </summary>
        Task<bool> Charge(Guid pool, Guid submissionId, CancellationToken cancellationToken);
    }

    public class ThroughputRepository : IThroughputRepository
    {
        private readonly string _connectionString;

        public ThroughputRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task Migrate()
        {
            // Creates the folder of the database file, taken relative to the current directory
            // when the path is relative. An empty data source or ":memory:" has no file, so the
            // step is skipped.
            var file = new SqliteConnectionStringBuilder(_connectionString).DataSource;
            if (!string.IsNullOrEmpty(file) && file != ":memory:")
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));

            using (var connection = await open(CancellationToken.None))
            {
                var command = connection.CreateCommand();
                // IF NOT EXISTS lets this run at every start without error. UNIQUE (License,
                // Expiry) is the key that UpdatePool's ON CONFLICT targets, and making Submission
                // the primary key lets a submission be charged at most once across all pools.
                command.CommandText = @"
CREATE TABLE IF NOT EXISTS Pools (Id TEXT NOT NULL PRIMARY KEY, License TEXT NOT NULL, Expiry TEXT NOT NULL,
    Quota INTEGER NOT NULL, Used INTEGER NOT NULL DEFAULT 0, UNIQUE (License, Expiry));
CREATE TABLE IF NOT EXISTS Charges (Submission TEXT NOT NULL PRIMARY KEY, Pool TEXT NOT NULL REFERENCES Pools (Id), Timestamp TEXT NOT NULL);";
                await command.ExecuteNonQueryAsync();
            }
        }

        public async Task<IReadOnlyList<IPoolSummary>> GetPools(CancellationToken cancellationToken)
        {
            var pools = new List<IPoolSummary>();
            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                // Expiry is stored as zero-padded ISO year-month-day text, so sorting the text
                // sorts by date and the earliest-expiring pool comes first.
                command.CommandText = "SELECT Id, Expiry, Quota, Used FROM Pools ORDER BY Expiry";
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        pools.Add(new PoolSummary
                        {
                            Id = Guid.Parse(reader.GetString(0)),
                            Expiry = LocalDatePattern.Iso.Parse(reader.GetString(1)).Value,
                            TotalQuota = reader.GetInt32(2),
                            UsedQuota = reader.GetInt32(3)
                        });
                    }
                }
            }

            return pools;
        }

        public async Task UpdatePool(Guid license, LocalDate expiry, int quota, CancellationToken cancellationToken)
        {
            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                // For a new licence and expiry, a row is inserted with Used 0 and the fresh id.
                // For an existing pair only Quota changes: Id and Used are kept and the generated
                // id is discarded. A quota lowered below Used stops further charges, because
                // Charge requires Used < Quota.
                command.CommandText = @"INSERT INTO Pools (Id, License, Expiry, Quota, Used) VALUES (@id, @license, @expiry, @quota, 0)
ON CONFLICT (License, Expiry) DO UPDATE SET Quota = excluded.Quota";
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("D"));
                command.Parameters.AddWithValue("@license", license.ToString("D"));
                command.Parameters.AddWithValue("@expiry", LocalDatePattern.Iso.Format(expiry));
                command.Parameters.AddWithValue("@quota", quota);
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task<bool> Charge(Guid pool, Guid submissionId, CancellationToken cancellationToken)
        {
            using (var connection = await open(cancellationToken))
            using (var transaction = connection.BeginTransaction())
            {
                var record = connection.CreateCommand();
                record.Transaction = transaction;
                record.CommandText = "INSERT OR IGNORE INTO Charges (Submission, Pool, Timestamp) VALUES (@submission, @pool, @timestamp)";
                record.Parameters.AddWithValue("@submission", submissionId.ToString("D"));
                record.Parameters.AddWithValue("@pool", pool.ToString("D"));
                record.Parameters.AddWithValue("@timestamp", DateTimeOffset.UtcNow.ToString("o"));
                // Zero rows inserted means the submission is already in Charges, so it was charged
                // before. Answering true stops a repeat from using quota twice, and nothing was
                // written that would need a commit.
                if (await record.ExecuteNonQueryAsync(cancellationToken) == 0)
                {
                    return true;
                }

                var charge = connection.CreateCommand();
                charge.Transaction = transaction;
                charge.CommandText = "UPDATE Pools SET Used = Used + 1 WHERE Id = @pool AND Used < Quota";
                charge.Parameters.AddWithValue("@pool", pool.ToString("D"));
                // Zero rows updated means the pool is full or unknown. The rollback removes the
                // Charges row just inserted, so the caller can try the next pool with the same
                // submission. For example, Quota 5 and Used 5 gives false, while Used 4 becomes 5
                // and gives true.
                if (await charge.ExecuteNonQueryAsync(cancellationToken) == 0)
                {
                    transaction.Rollback();
                    return false;
                }

                transaction.Commit();
                return true;
            }
        }

        private async Task<SqliteConnection> open(CancellationToken cancellationToken)
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
    }
}
