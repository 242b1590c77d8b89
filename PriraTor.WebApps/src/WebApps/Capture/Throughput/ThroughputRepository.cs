/*
 * Reads and writes the capture throughput database, opening a fresh SQLite connection for each
 * call. Pools are upserted by licence id and expiry date, and each capture increments its pool's
 * counter and adds a Captures row in one transaction. LastCaptures reads back the latest timestamp
 * per device. GUIDs are stored as text in the "D" form and dates in ISO form, so the keys written
 * by one method match those queried by another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using NodaTime;
using NodaTime.Text;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.FileManagement;

namespace PriraTor.WebApps.Capture.Throughput
{
    /// <summary>
    /// The capture throughput database: one pool per licence and expiry, and one row per capture
    /// charged to a pool. Its tables are made by <see cref="Bootstrap"/>.
    /// </summary>
    public class ThroughputRepository
    {
        // Fixed width, so that the latest timestamp is also the greatest text.
        private static readonly InstantPattern TimestampPattern = InstantPattern.CreateWithInvariantCulture("uuuu'-'MM'-'dd'T'HH':'mm':'ss.fffffff'Z'");

        private readonly string _connectionString;

        public ThroughputRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IReadOnlyList<IThroughputPool>> GetPools(CancellationToken ct)
        {
            var pools = new List<IThroughputPool>();
            using (var connection = await open(ct))
            {
                var command = connection.CreateCommand();
                // Expiry is stored as ISO yyyy-MM-dd text, which sorts in date order.
                command.CommandText = "SELECT Id, License, Expiry, Quota, Consumed FROM Pools ORDER BY Expiry";
                using (var reader = await command.ExecuteReaderAsync(ct))
                {
                    while (await reader.ReadAsync(ct))
                    {
                        // A row whose text does not parse as a GUID or an ISO date makes the whole
                        // read throw.
                        pools.Add(new ThroughputPool(
                            Guid.Parse(reader.GetString(0)),
                            Guid.Parse(reader.GetString(1)),
                            LocalDatePattern.Iso.Parse(reader.GetString(2)).Value,
                            new PoolUsage(reader.GetInt64(3), reader.GetInt64(4))));
                    }
                }
            }

            return pools;
        }

        /// <summary>
        /// Sets the quota of the pool of this licence and expiry, creating the pool when it is new.
        /// </summary>
        public async Task UpdatePool(Guid license, LocalDate expiry, long quota, CancellationToken ct)
        {
            using (var connection = await open(ct))
            {
                var command = connection.CreateCommand();
                // On conflict only Quota is replaced, and the existing Id and Consumed are kept:
                // re-applying a licence whose quota rose from 500 to 1000 keeps its 120 consumed
                // pages and leaves 880.
                command.CommandText = @"INSERT INTO Pools (Id, License, Expiry, Quota, Consumed) VALUES (@id, @license, @expiry, @quota, 0)
ON CONFLICT (License, Expiry) DO UPDATE SET Quota = excluded.Quota";
                // A new id is generated on every call but is stored only when the row is inserted.
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("D"));
                command.Parameters.AddWithValue("@license", license.ToString("D"));
                command.Parameters.AddWithValue("@expiry", LocalDatePattern.Iso.Format(expiry));
                command.Parameters.AddWithValue("@quota", quota);
                await command.ExecuteNonQueryAsync(ct);
            }
        }

        /// <summary>
        /// Charges one capture to the pool and records it for the device.
        /// </summary>
        public async Task Charge(Guid pool, DeviceId device, FileId file, string name, string user, Instant timestamp, CancellationToken ct)
        {
            // The counter and the capture row go in one transaction; if either command throws, the
            // transaction is disposed uncommitted and neither change remains.
            using (var connection = await open(ct))
            using (var transaction = connection.BeginTransaction())
            {
                var charge = connection.CreateCommand();
                charge.Transaction = transaction;
                // Charge itself does not compare Consumed with Quota, and an unknown pool id
                // updates no row.
                charge.CommandText = "UPDATE Pools SET Consumed = Consumed + 1 WHERE Id = @pool";
                charge.Parameters.AddWithValue("@pool", pool.ToString("D"));
                await charge.ExecuteNonQueryAsync(ct);

                var record = connection.CreateCommand();
                record.Transaction = transaction;
                record.CommandText = "INSERT INTO Captures (Pool, Device, File, Name, User, Timestamp) VALUES (@pool, @device, @file, @name, @user, @timestamp)";
                record.Parameters.AddWithValue("@pool", pool.ToString("D"));
                // DeviceId.ToString gives the "D" form, the same text that LastCaptures searches
                // for.
                record.Parameters.AddWithValue("@device", device.ToString());
                record.Parameters.AddWithValue("@file", file.ToString());
                record.Parameters.AddWithValue("@name", (object) name ?? DBNull.Value);
                record.Parameters.AddWithValue("@user", (object) user ?? DBNull.Value);
                // Fixed-width UTC text (see TimestampPattern), so MAX(Timestamp) in LastCaptures
                // picks the latest capture.
                record.Parameters.AddWithValue("@timestamp", TimestampPattern.Format(timestamp));
                await record.ExecuteNonQueryAsync(ct);

                transaction.Commit();
            }
        }

        /// <summary>
        /// The time of the last capture of each of these devices that captured at all.
        /// </summary>
        public async Task<IEnumerable<KeyValuePair<Guid, DateTimeOffset>>> LastCaptures(IEnumerable<DeviceId> devices, CancellationToken ct)
        {
            var ids = devices.Select(device => device.ToString()).ToArray();
            var result = new List<KeyValuePair<Guid, DateTimeOffset>>();
            // An empty list returns at once, since IN () would not be valid SQL.
            if (ids.Length == 0)
            {
                return result;
            }

            using (var connection = await open(ct))
            {
                var command = connection.CreateCommand();
                // One parameter per device, named @d0, @d1 and so on and formatted with the
                // invariant culture so the names stay plain digits; the ids themselves never enter
                // the SQL text.
                var names = ids.Select((id, i) => "@d" + i.ToString(CultureInfo.InvariantCulture)).ToArray();
                // GROUP BY yields one row per device that has captures, and a device listed twice
                // still gives one row: three devices of which one never captured yield two pairs.
                command.CommandText = $"SELECT Device, MAX(Timestamp) FROM Captures WHERE Device IN ({string.Join(", ", names)}) GROUP BY Device";
                for (var i = 0; i < ids.Length; i++)
                {
                    command.Parameters.AddWithValue(names[i], ids[i]);
                }

                using (var reader = await command.ExecuteReaderAsync(ct))
                {
                    while (await reader.ReadAsync(ct))
                    {
                        // Parses with the same pattern Charge formats with.
                        var timestamp = TimestampPattern.Parse(reader.GetString(1)).Value;
                        result.Add(new KeyValuePair<Guid, DateTimeOffset>(Guid.Parse(reader.GetString(0)), timestamp.ToDateTimeOffset()));
                    }
                }
            }

            return result;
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
