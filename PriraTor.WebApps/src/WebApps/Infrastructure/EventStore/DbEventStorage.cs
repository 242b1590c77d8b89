/*
 * Stores domain events in an ADO.NET database; subclasses supply the connection and the paging SQL
 * of their dialect. Writes share one connection and transaction per instance. BeginTransaction
 * opens them (Save does so itself), and Commit or Rollback disposes them. Reads open a short
 * connection of their own on each call. Save enforces optimistic concurrency: it compares the
 * stored aggregate version with the provider's Version, then advances it by the number of new
 * events. Events are stored as JSON with their CLR type name, which reads use to deserialize them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.WebApps.Infrastructure.EventStore
{
    /// <summary>
    /// Event storage over an ADO.NET database with two tables: EventProviders (one row per aggregate with
    /// its last version, checked on save so that two writers cannot both extend the same version) and
    /// Events (one row per event, JSON with its CLR type, Sequence giving the global save order).
    /// </summary>
    public abstract class DbEventStorage<TEvent> : IEventStorage<TEvent> where TEvent : IDomainEvent
    {
        /// <summary>
        /// Auto writes type names for values whose runtime type differs from the declared type, so
        /// polymorphic members of events round-trip.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        /// <summary>
        /// Both fields are set only between BeginTransaction and Commit or Rollback; they are null
        /// otherwise.
        /// </summary>
        private DbConnection _connection;
        private DbTransaction _transaction;

        /// <summary>
        /// Returns an unopened connection; open() opens it.
        /// </summary>
        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// SELECT ... ORDER BY Sequence with the dialect's paging (parameters @skip and @take).
        /// </summary>
        protected abstract string Page(string orderedSelect);

        public IEnumerable<TEvent> GetEvents(Guid id)
        {
            // read yields lazily, so ToList must run inside the using, before the connection is
            // disposed.
            using (var connection = open())
                return read(connection, "SELECT Type, Data FROM Events WHERE EventProviderId = @id ORDER BY Version", ("@id", id.ToString())).ToList();
        }

        public void BeginTransaction()
        {
            // A second call keeps the open transaction, so several Saves join one transaction
            // until Commit or Rollback.
            if (_transaction != null)
                return;
            _connection = open();
            _transaction = _connection.BeginTransaction();
        }

        public void Save(IEventProvider<TEvent> eventProvider, Guid? correlationId = null)
        {
            BeginTransaction();
            var changes = eventProvider.GetChanges().ToList();
            // A missing row counts as version 0, so a new aggregate must arrive with Version 0.
            var stored = scalar("SELECT Version FROM EventProviders WHERE Id = @id", ("@id", eventProvider.Id.ToString()));
            var storedVersion = stored == null ? 0 : Convert.ToInt32(stored);
            // When the check fails, the exception leaves the transaction open; it ends only on
            // Commit or Rollback.
            if (storedVersion != eventProvider.Version)
                throw new System.Data.DBConcurrencyException($"Aggregate {eventProvider.Id} is at version {storedVersion}, not {eventProvider.Version}");

            // The stored version moves to the provider's Version plus its change count. For
            // example, stored 3 with 2 changes becomes 5.
            execute(stored == null
                    ? "INSERT INTO EventProviders (Id, Type, Version) VALUES (@id, @type, @version)"
                    : "UPDATE EventProviders SET Version = @version WHERE Id = @id",
                ("@id", eventProvider.Id.ToString()), ("@type", typeName(eventProvider.GetType())), ("@version", eventProvider.Version + changes.Count));

            foreach (var @event in changes)
            {
                // The correlation id is set on the event object before serialization, so the JSON
                // and the column agree.
                @event.CorrelationId = correlationId;
                // In the SQL Server schema, the unique (EventProviderId, Version) pair rejects a
                // second event with the same version inside an aggregate.
                execute("INSERT INTO Events (Id, EventProviderId, Version, Type, Data, Timestamp, CorrelationId) VALUES (@id, @provider, @version, @type, @data, @timestamp, @correlation)",
                    ("@id", @event.Id.ToString()), ("@provider", eventProvider.Id.ToString()), ("@version", @event.Version),
                    ("@type", typeName(@event.GetType())), ("@data", JsonConvert.SerializeObject(@event, JsonSettings)),
                    ("@timestamp", @event.Timestamp.ToString("o")), ("@correlation", (object)correlationId?.ToString() ?? DBNull.Value));
            }
        }

        /// <summary>
        /// With no transaction open, this only clears the fields. The method runs synchronously and
        /// returns a completed task.
        /// </summary>
        public Task Commit(CancellationToken ct)
        {
            _transaction?.Commit();
            close();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposing in close() leaves the instance ready for a fresh BeginTransaction.
        /// </summary>
        public void Rollback()
        {
            _transaction?.Rollback();
            close();
        }

        public Task<long> GetEventCount(CancellationToken cancellationToken)
        {
            // Convert.ToInt64 accepts whichever integer type the provider returns for COUNT.
            using (var connection = open())
                return Task.FromResult(Convert.ToInt64(scalar(connection, null, "SELECT COUNT(*) FROM Events")));
        }

        public Task<long> GetEventCountSince(Guid? id = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // A null or unknown @since gives sequence 0. With sequences starting at 1, as SQL
            // Server's IDENTITY(1,1) does, every event is counted.
            using (var connection = open())
                return Task.FromResult(Convert.ToInt64(scalar(connection, null, "SELECT COUNT(*) FROM Events WHERE Sequence > " + SequenceOf, ("@since", (object)id?.ToString() ?? DBNull.Value))));
        }

        public Task<IEnumerable<TEvent>> GetEvents(long skip = 0, long take = 0)
        {
            // The subclass's Page fills in how @skip and @take limit the rows.
            using (var connection = open())
                return Task.FromResult<IEnumerable<TEvent>>(read(connection, Page("SELECT Type, Data FROM Events ORDER BY Sequence"), ("@skip", skip), ("@take", take)).ToList());
        }

        public Task<IEnumerable<TEvent>> GetEventsSince(Guid? id = null, long take = 0)
        {
            // Skip is fixed at 0 because the starting position comes from @since.
            using (var connection = open())
                return Task.FromResult<IEnumerable<TEvent>>(read(connection, Page("SELECT Type, Data FROM Events WHERE Sequence > " + SequenceOf + " ORDER BY Sequence"),
                    ("@since", (object)id?.ToString() ?? DBNull.Value), ("@skip", 0L), ("@take", take)).ToList());
        }

        /// <summary>
        /// The sequence number of the event @since, 0 when it is null or unknown.
        /// </summary>
        private const string SequenceOf = "COALESCE((SELECT Sequence FROM Events WHERE Id = @since), 0)";

        /// <summary>
        /// Uses the full type name plus the simple assembly name, with no version, so stored rows
        /// do not pin an assembly version.
        /// </summary>
        private static string typeName(Type type) => $"{type.FullName}, {type.Assembly.GetName().Name}";

        private DbConnection open()
        {
            var connection = CreateConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Fields are nulled after disposal, so BeginTransaction's null check opens a new
        /// connection next time.
        /// </summary>
        private void close()
        {
            _transaction?.Dispose();
            _connection?.Dispose();
            _transaction = null;
            _connection = null;
        }

        /// <summary>
        /// The command and reader stay open until enumeration ends. Type.GetType with true throws
        /// when a stored type name cannot be resolved.
        /// </summary>
        private IEnumerable<TEvent> read(DbConnection connection, string sql, params (string, object)[] parameters)
        {
            using (var dbCommand = createCommand(connection, null, sql, parameters))
            using (var reader = dbCommand.ExecuteReader())
                while (reader.Read())
                    yield return (TEvent)JsonConvert.DeserializeObject(reader.GetString(1), Type.GetType(reader.GetString(0), true), JsonSettings);
        }

        /// <summary>
        /// Uses the shared transaction, so it is valid only after BeginTransaction.
        /// </summary>
        private object scalar(string sql, params (string, object)[] parameters) => scalar(_connection, _transaction, sql, parameters);

        private static object scalar(DbConnection connection, DbTransaction transaction, string sql, params (string, object)[] parameters)
        {
            using (var dbCommand = createCommand(connection, transaction, sql, parameters))
            {
                var value = dbCommand.ExecuteScalar();
                // DBNull is mapped to null so that callers such as Save test null alone for a
                // missing value.
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>
        /// Runs inside the shared transaction, so its writes commit or roll back with the rest of
        /// Save.
        /// </summary>
        private void execute(string sql, params (string, object)[] parameters)
        {
            using (var dbCommand = createCommand(_connection, _transaction, sql, parameters))
                dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Values are passed unchanged, so a null must be given as DBNull.Value, as the callers do.
        /// </summary>
        private static DbCommand createCommand(DbConnection connection, DbTransaction transaction, string sql, (string, object)[] parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }

            return command;
        }
    }
}
