/*
 * Keeps ReceivedMessage envelopes in one SQLite table, opening a new connection for each call and
 * disposing it when done. Ids are stored as Guid text, Received in round-trip "o" text, Status as
 * its integer and Recipients joined by newlines; read reverses each conversion. CreateOrUpdateDb
 * creates the Messages table that every other method queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// The received messages in a SQLite database. Recipients are stored one per line.
    /// </summary>
    public class SqliteMessageRespository : IMessageRepository
    {
        private readonly string _connectionString;

        public SqliteMessageRespository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates the database file, its folder and the table when they are missing.
        /// </summary>
        public async Task CreateOrUpdateDb()
        {
            // A relative DataSource is resolved against the current directory, so "Data
            // Source=data/mail.db" gives the folder data under it. CreateDirectory does nothing
            // when the folder exists.
            var folder = Path.GetDirectoryName(Path.GetFullPath(new SqliteConnectionStringBuilder(_connectionString).DataSource));
            Directory.CreateDirectory(folder);

            using (var connection = await open(CancellationToken.None))
            {
                var command = connection.CreateCommand();
                // IF NOT EXISTS lets the script run again safely. The index on (Status, Received)
                // serves the filter and the ordering in GetByStatus.
                command.CommandText = @"
CREATE TABLE IF NOT EXISTS Messages (Id TEXT NOT NULL PRIMARY KEY, Received TEXT NOT NULL, Status INTEGER NOT NULL,
    Sender TEXT NOT NULL, Recipients TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS IX_Messages_Status ON Messages (Status, Received);";
                await command.ExecuteNonQueryAsync();
            }
        }

        public async Task Add(ReceivedMessage message, CancellationToken cancellationToken)
        {
            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                command.CommandText = "INSERT INTO Messages (Id, Received, Status, Sender, Recipients) VALUES (@id, @received, @status, @sender, @recipients)";
                command.Parameters.AddWithValue("@id", message.Id.ToString());
                // The "o" form keeps the offset and fractional seconds, and read parses it back
                // with RoundtripKind.
                command.Parameters.AddWithValue("@received", message.Received.ToString("o", CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@status", (int)message.Status);
                command.Parameters.AddWithValue("@sender", message.Sender ?? string.Empty);
                // ["a@x", "b@y"] is stored as "a@x\nb@y". An empty list is stored as "", which
                // read turns back into an empty array rather than [""].
                command.Parameters.AddWithValue("@recipients", string.Join("\n", message.Recipients ?? new string[0]));
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task<ReceivedMessage> Get(Guid messageId, CancellationToken cancellationToken)
        {
            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Id, Received, Status, Sender, Recipients FROM Messages WHERE Id = @id";
                command.Parameters.AddWithValue("@id", messageId.ToString());
                // Id is the primary key, so there is at most one row. SingleOrDefault gives null
                // when there is none.
                return (await read(command, cancellationToken)).SingleOrDefault();
            }
        }

        public async Task<IReadOnlyList<ReceivedMessage>> GetByStatus(IEnumerable<MailItemStatus> statuses, CancellationToken cancellationToken)
        {
            // Distinct gives each status a single parameter. Empty input returns early because "IN
            // ()" is not valid SQL.
            var wanted = statuses.Distinct().ToArray();
            if (wanted.Length == 0)
            {
                return new ReceivedMessage[0];
            }

            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                // Values go in as generated parameters: Pending and Hold give "IN (@s0, @s1)".
                var names = wanted.Select((status, i) => "@s" + i).ToArray();
                command.CommandText = $"SELECT Id, Received, Status, Sender, Recipients FROM Messages WHERE Status IN ({string.Join(", ", names)}) ORDER BY Received";
                for (var i = 0; i < wanted.Length; i++)
                {
                    command.Parameters.AddWithValue(names[i], (int)wanted[i]);
                }
                return await read(command, cancellationToken);
            }
        }

        public async Task UpdateStatus(Guid messageId, MailItemStatus status, CancellationToken cancellationToken)
        {
            using (var connection = await open(cancellationToken))
            {
                var command = connection.CreateCommand();
                // An unknown id updates no row and raises no error.
                command.CommandText = "UPDATE Messages SET Status = @status WHERE Id = @id";
                command.Parameters.AddWithValue("@status", (int)status);
                command.Parameters.AddWithValue("@id", messageId.ToString());
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// The caller owns the opened connection and must dispose it, as each method does with
        /// using.
        /// </summary>
        private async Task<SqliteConnection> open(CancellationToken cancellationToken)
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            return connection;
        }

        /// <summary>
        /// Column positions follow the SELECT order Id, Received, Status, Sender, Recipients shared
        /// by Get and GetByStatus.
        /// </summary>
        private static async Task<List<ReceivedMessage>> read(SqliteCommand command, CancellationToken cancellationToken)
        {
            var messages = new List<ReceivedMessage>();
            using (var reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                while (await reader.ReadAsync(cancellationToken))
                {
                    // An empty Recipients column is checked before splitting, because Split on ""
                    // would give one empty recipient.
                    var recipients = reader.GetString(4);
                    messages.Add(new ReceivedMessage
                    {
                        Id = Guid.Parse(reader.GetString(0)),
                        Received = DateTimeOffset.Parse(reader.GetString(1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        Status = (MailItemStatus)reader.GetInt32(2),
                        Sender = reader.GetString(3),
                        Recipients = recipients.Length == 0 ? new string[0] : recipients.Split('\n')
                    });
                }
            }
            // An empty list means no rows matched.
            return messages;
        }
    }
}
