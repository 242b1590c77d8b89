/*
 * Keeps the process manager states and the stream position of one unit of work in SQL Server. The
 * three repositories share the unit's staged changes. Save and Remove only stage a state keyed by
 * manager type and id, with null standing for a removal. Get and FindByItem look at those staged
 * states before reading the database, so a handler sees its own uncommitted changes. Commit then
 * writes every staged state, and the position if it changed, in one transaction and clears them.
 * The bootstrap creates the two tables these queries use.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.ProcessItem;

namespace PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers.SqlServer
{
    /// <summary>
    /// Process manager states in a SQL Server database (table ProcessManagers: one JSON row per
    /// manager; table ProcessManagerPositions: the stream position). Reads go to the database,
    /// changes wait for Commit, which writes them in one transaction.
    /// </summary>
    public class SqlServerManagerUnitOfWork : IManagerUnitOfWork
    {
        /// <summary>
        /// Name of the single ProcessManagerPositions row that holds the position; Position and
        /// Commit both use it.
        /// </summary>
        private const string PositionName = "processManagers";

        private readonly string _connectionString;
        /// <summary>
        /// Staged states keyed by manager type and id, the same pair as the table's primary key. A
        /// null value is a removal, and a key keeps only the last Save or Remove made before
        /// Commit.
        /// </summary>
        private readonly Dictionary<(Type, Guid), ProcessManagerState> _changes = new Dictionary<(Type, Guid), ProcessManagerState>();
        private Guid? _position;
        /// <summary>
        /// _positionRead caches the position after the first read or after a set; _positionChanged
        /// tells Commit whether the row must be written.
        /// </summary>
        private bool _positionRead;
        private bool _positionChanged;

        public SqlServerManagerUnitOfWork(string connectionString)
        {
            _connectionString = connectionString;
            CreateItem = new CreateItemRepository(this);
            PreProcessing = new PreProcessingRepository(this);
            Processing = new ProcessingRepository(this);
        }

        public ICreateItemManagerRepository CreateItem { get; }

        public IPreProcessItemManagerRepository PreProcessing { get; }

        public IProcessItemManagerRepository Processing { get; }

        public Guid? Position
        {
            get
            {
                // The row is read at most once per unit of work. After that the cached value is
                // returned without a query, even when the read found nothing.
                if (!_positionRead)
                {
                    using (var connection = open())
                    {
                        var command = connection.CreateCommand();
                        command.CommandText = "SELECT EventId FROM ProcessManagerPositions WHERE Name = @name";
                        command.Parameters.AddWithValue("@name", PositionName);
                        var value = command.ExecuteScalar();
                        // No row, or a row whose EventId is NULL, gives a null position, which the
                        // replay takes as a store holding no state.
                        _position = value == null || value == DBNull.Value ? (Guid?)null : Guid.Parse((string)value);
                    }

                    _positionRead = true;
                }

                return _position;
            }
            set
            {
                _position = value;
                // Setting also marks the value as read, so a later get returns it rather than the
                // stored row.
                _positionRead = true;
                _positionChanged = true;
            }
        }

        public async Task Commit(CancellationToken cancellationToken)
        {
            // With nothing staged, no connection is opened at all.
            if (!_changes.Any() && !_positionChanged)
                return;

            using (var connection = open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var change in _changes)
                {
                    // Each staged key is written by deleting its row and, unless it is a removal,
                    // inserting the new one. Type holds only the short type name.
                    var delete = connection.CreateCommand();
                    delete.Transaction = transaction;
                    delete.CommandText = "DELETE FROM ProcessManagers WHERE Type = @type AND Id = @id";
                    delete.Parameters.AddWithValue("@type", change.Key.Item1.Name);
                    delete.Parameters.AddWithValue("@id", change.Key.Item2.ToString("D"));
                    await delete.ExecuteNonQueryAsync(cancellationToken);

                    // A null state is a staged Remove, so only the delete runs.
                    if (change.Value == null)
                        continue;

                    var insert = connection.CreateCommand();
                    insert.Transaction = transaction;
                    insert.CommandText = "INSERT INTO ProcessManagers (Type, Id, ItemId, Data) VALUES (@type, @id, @item, @data)";
                    insert.Parameters.AddWithValue("@type", change.Key.Item1.Name);
                    insert.Parameters.AddWithValue("@id", change.Key.Item2.ToString("D"));
                    // ItemId is kept as a column of its own so FindByItem can query on it; Data
                    // holds the whole state as JSON.
                    insert.Parameters.AddWithValue("@item", change.Value.ItemId.ToString("D"));
                    insert.Parameters.AddWithValue("@data", JsonConvert.SerializeObject(change.Value));
                    await insert.ExecuteNonQueryAsync(cancellationToken);
                }

                if (_positionChanged)
                {
                    var position = connection.CreateCommand();
                    position.Transaction = transaction;
                    // Upsert of the position row. The first time, the UPDATE matches nothing, so
                    // @@ROWCOUNT is 0 and the row is inserted.
                    position.CommandText = @"UPDATE ProcessManagerPositions SET EventId = @event WHERE Name = @name;
IF @@ROWCOUNT = 0 INSERT INTO ProcessManagerPositions (Name, EventId) VALUES (@name, @event);";
                    position.Parameters.AddWithValue("@name", PositionName);
                    // A null position is written as NULL.
                    position.Parameters.AddWithValue("@event", (object)_position?.ToString("D") ?? DBNull.Value);
                    await position.ExecuteNonQueryAsync(cancellationToken);
                }

                // The states and the position become visible together only here. An exception
                // before this point leaves the transaction uncommitted and the staged changes
                // still held, because clearing comes after.
                transaction.Commit();
            }

            // Clearing lets the same unit of work commit again without rewriting the same rows.
            _changes.Clear();
            _positionChanged = false;
        }

        private SqlConnection open()
        {
            var connection = new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private TManager read<TManager>(string where, Guid value) where TManager : ProcessManagerState
        {
            using (var connection = open())
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Data FROM ProcessManagers WHERE Type = @type AND " + where;
                command.Parameters.AddWithValue("@type", typeof(TManager).Name);
                command.Parameters.AddWithValue("@value", value.ToString("D"));
                var data = command.ExecuteScalar() as string;
                return data == null ? null : JsonConvert.DeserializeObject<TManager>(data);
            }
        }

        private class Repository<TManager> : IManagerRepository<TManager> where TManager : ProcessManagerState
        {
            private readonly SqlServerManagerUnitOfWork _unitOfWork;

            public Repository(SqlServerManagerUnitOfWork unitOfWork)
            {
                _unitOfWork = unitOfWork;
            }

            public TManager Get(Guid id)
            {
                // A staged change wins over the database, and this includes a staged removal,
                // whose null value comes back as null.
                if (_unitOfWork._changes.TryGetValue((typeof(TManager), id), out var changed))
                    return (TManager)changed;
                return _unitOfWork.read<TManager>("Id = @value", id);
            }

            public TManager FindByItem(Guid itemId)
            {
                // Example: manager M is stored with ItemId X and staged with ItemId Y.
                // FindByItem(X) finds no staged match and reads M from the database, then sees
                // that M's id is staged and returns null, since the staged M no longer belongs to
                // X. FindByItem(Y) returns the staged M.
                var changed = _unitOfWork._changes.Where(c => c.Key.Item1 == typeof(TManager)).ToList();
                // OfType skips staged removals, whose value is null.
                var staged = changed.Select(c => c.Value).OfType<TManager>().FirstOrDefault(m => m.ItemId == itemId);
                if (staged != null)
                    return staged;

                var stored = _unitOfWork.read<TManager>("ItemId = @value", itemId);
                return stored == null || changed.Any(c => c.Key.Item2 == stored.Id) ? null : stored;
            }

            public void Save(TManager manager) => _unitOfWork._changes[(typeof(TManager), manager.Id)] = manager;

            public void Remove(Guid id) => _unitOfWork._changes[(typeof(TManager), id)] = null;
        }

        private class CreateItemRepository : Repository<CreateItemManager>, ICreateItemManagerRepository
        {
            public CreateItemRepository(SqlServerManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }

        private class PreProcessingRepository : Repository<PreProcessItemManager>, IPreProcessItemManagerRepository
        {
            public PreProcessingRepository(SqlServerManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }

        private class ProcessingRepository : Repository<ProcessItemManager>, IProcessItemManagerRepository
        {
            public ProcessingRepository(SqlServerManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }
    }

    /// <summary>
    /// Creates the process manager tables in the SQL Server database when they are missing.
    /// </summary>
    public class SqlServerProcessManagerBootstrap : IProcessManagerBootstrap
    {
        private readonly string _connectionString;

        public SqlServerProcessManagerBootstrap(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Tables that already exist are left as they are; the script only adds missing ones. Id,
        /// ItemId and EventId hold GUIDs in 'D' text form, which fits the 36 characters.
        /// </summary>
        public async Task CreateOrUpgrade(CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                var command = connection.CreateCommand();
                command.CommandText = @"
IF OBJECT_ID('ProcessManagers') IS NULL
    CREATE TABLE ProcessManagers (Type NVARCHAR(100) NOT NULL, Id NVARCHAR(36) NOT NULL, ItemId NVARCHAR(36) NOT NULL, Data NVARCHAR(MAX) NOT NULL,
        CONSTRAINT PK_ProcessManagers PRIMARY KEY (Type, Id));
IF OBJECT_ID('ProcessManagerPositions') IS NULL
    CREATE TABLE ProcessManagerPositions (Name NVARCHAR(100) NOT NULL PRIMARY KEY, EventId NVARCHAR(36) NULL);";
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }
    }
}
