using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace PriraTor.WebApps.Forms.Process_Managers
{
    /// <summary>
    /// Where a process manager keeps how far each of its processes got: one row per process, with its
    /// state and the ids it met on the way. Every call opens its own connection, so concurrent callers
    /// do not share one.
    /// </summary>
    public abstract class ProcessManagerStore
    {
        private readonly string _connectionString;
        private readonly string _table;

        protected ProcessManagerStore(string connectionString, string table)
        {
            _connectionString = connectionString;
            _table = table;
        }

        public async Task CreateOrUpgrade()
        {
            using (var connection = await open())
            {
                var command = connection.CreateCommand();
                command.CommandText = $@"CREATE TABLE IF NOT EXISTS {_table} (Id TEXT NOT NULL PRIMARY KEY, State TEXT NOT NULL,
    Related TEXT, Detail TEXT, Updated TEXT NOT NULL)";
                await command.ExecuteNonQueryAsync();
            }
        }

        protected async Task<(string State, Guid? Related, string Detail)?> Read(Guid id)
        {
            using (var connection = await open())
            {
                var command = connection.CreateCommand();
                command.CommandText = $"SELECT State, Related, Detail FROM {_table} WHERE Id = @id";
                command.Parameters.AddWithValue("@id", id.ToString("D"));
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return null;
                    return (reader.GetString(0),
                        reader.IsDBNull(1) ? (Guid?)null : Guid.Parse(reader.GetString(1)),
                        reader.IsDBNull(2) ? null : reader.GetString(2));
                }
            }
        }

        protected async Task Write(Guid id, string state, Guid? related, string detail)
        {
            using (var connection = await open())
            {
                var command = connection.CreateCommand();
                command.CommandText = $@"INSERT INTO {_table} (Id, State, Related, Detail, Updated) VALUES (@id, @state, @related, @detail, @updated)
ON CONFLICT (Id) DO UPDATE SET State = excluded.State, Related = excluded.Related, Detail = excluded.Detail, Updated = excluded.Updated";
                command.Parameters.AddWithValue("@id", id.ToString("D"));
                command.Parameters.AddWithValue("@state", state);
                command.Parameters.AddWithValue("@related", (object)related?.ToString("D") ?? DBNull.Value);
                command.Parameters.AddWithValue("@detail", (object)detail ?? DBNull.Value);
                command.Parameters.AddWithValue("@updated", DateTimeOffset.UtcNow.ToString("o"));
                await command.ExecuteNonQueryAsync();
            }
        }

        private async Task<SqliteConnection> open()
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync();
            return connection;
        }
    }

    public enum SubmissionProcessState
    {
        Created,
        Paying,
        Submitting,
        Complete,
        Failed
    }

    /// <summary>
    /// The submissions the submission process manager has met, with the payment each waits for.
    /// </summary>
    public class SubmissionProcessManagerContext : ProcessManagerStore
    {
        public SubmissionProcessManagerContext(string connectionString) : base(connectionString, "SubmissionProcesses")
        {
        }

        /// <summary>
        /// The state of the submission's process; null when it has not started.
        /// </summary>
        public async Task<SubmissionProcessState?> GetState(Guid submissionId)
        {
            var row = await Read(submissionId);
            return row.HasValue ? (SubmissionProcessState?)Enum.Parse(typeof(SubmissionProcessState), row.Value.State) : null;
        }

        public Task SetState(Guid submissionId, SubmissionProcessState state, Guid? paymentId = null, string error = null) =>
            Write(submissionId, state.ToString(), paymentId, error);
    }

    public enum PaymentProcessState
    {
        Charging,
        Successful,
        Failed
    }

    /// <summary>
    /// The payments the payment process manager has charged, with their transactions.
    /// </summary>
    public class PaymentProcessManagerContext : ProcessManagerStore
    {
        public PaymentProcessManagerContext(string connectionString) : base(connectionString, "PaymentProcesses")
        {
        }

        /// <summary>
        /// The state of the payment's process; null when it has not started.
        /// </summary>
        public async Task<PaymentProcessState?> GetState(Guid paymentId)
        {
            var row = await Read(paymentId);
            return row.HasValue ? (PaymentProcessState?)Enum.Parse(typeof(PaymentProcessState), row.Value.State) : null;
        }

        public Task SetState(Guid paymentId, PaymentProcessState state, Guid? transactionId = null, string reason = null) =>
            Write(paymentId, state.ToString(), transactionId, reason);
    }
}
