/*
 * Stores upload tasks and their events in a SQLite file and reads them back as DTOs. Load is the
 * only way to get an instance: it builds the object and creates the schema when the file does not
 * exist yet, and leaves an existing file as it is. Every public method opens its own connection
 * through GetConnection and holds the shared lock: the write lock for schema creation and inserts,
 * the read lock for queries. Reads can therefore overlap each other but not a write. Events are
 * linked to tasks by TaskId, and GetUploadTasks joins them back into each task's Events.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;

namespace WelroMex.New_Business.Services
{
    public partial class EwaDatabase
    {
        /// <summary>
        /// Path tested with File.Exists to decide whether the schema has to be created.
        /// </summary>
        private readonly string _dbFile;
        /// <summary>
        /// One lock per instance, so it only orders callers of the same EwaDatabase object, not
        /// other instances opened on the same file.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        private const string Version = "0.1.0";

        /// <summary>
        /// Task columns come before event columns, which is the order the Dapper multi-map in
        /// GetUploadTasks splits on. Because the join is inner, a task with no event rows is not
        /// returned.
        /// </summary>
        private const string GetUploadTasksQuery = "SELECT task.*, event.* FROM UploadTasks task INNER JOIN UploadTaskEvents event ON task.Id = event.TaskId";

        private EwaDatabase(string dbFile)
        {
            _dbFile = dbFile;
        }

        /// <summary>
        /// Initialise runs before the instance is handed out, so callers never get an object whose
        /// file has not been checked.
        /// </summary>
        public static EwaDatabase Load(string dbFile)
        {
            var db = new EwaDatabase(dbFile);
            db.Initialise();
            return db;
        }

        private bool IsCompatible()
        {
            return true;
        }

        private void Initialise()
        {
            // Only existence is tested; an existing file is used without running any CREATE TABLE.
            if (!File.Exists(_dbFile))
            {
                CreateDatabase();
            }
        }

        private void CreateDatabase()
        {
            // The columns match the @-parameters that AddTask binds from UploadTaskDTO: Id,
            // UserId, IntegrationServiceId and Payload.
            const string uploadTasksInit = @"CREATE TABLE UploadTasks (
                            Id STRING PRIMARY KEY,
                            UserId STRING NOT NULL,
                            IntegrationServiceId STRING NOT NULL,
                            Payload STRING NOT NULL
                        )";


            
            // Each event row points at its task through TaskId. Metadata is the only nullable
            // column.
            const string uploadTaskEventsInit = @"CREATE TABLE UploadTaskEvents (
                            Id STRING PRIMARY KEY,
                            TaskId STRING NOT NULL,
                            EventType STRING NOT NULL,
                            Timestamp INTEGER NOT NULL,
                            Metadata STRING,
                            FOREIGN KEY (TaskId) REFERENCES UploadTasks(Id)
                        )";

            // The write lock keeps this instance's readers and inserts out while the tables are
            // being created.
            _lock.EnterWriteLock();
            try
            {
                using (var connection = GetConnection())
                using (var tx = connection.BeginTransaction(global::System.Data.IsolationLevel.Serializable))
                {
                    using (var updateVersionCmd = connection.CreateCommand())
                    {
                        updateVersionCmd.CommandType = global::System.Data.CommandType.Text;
                        updateVersionCmd.CommandText = "PRAGMA user_version = @version";
                        updateVersionCmd.Parameters.AddWithValue("version", Version);
                        updateVersionCmd.ExecuteNonQuery();
                    }

                    using (var initCmd = connection.CreateCommand())
                    {
                        initCmd.CommandType = global::System.Data.CommandType.Text;
                        initCmd.CommandText = uploadTasksInit;
                        initCmd.ExecuteNonQuery();
                    }
                    
                    using (var initCmd = connection.CreateCommand())
                    {
                        initCmd.CommandType = global::System.Data.CommandType.Text;
                        initCmd.CommandText = uploadTaskEventsInit;
                        initCmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                }
            }
            finally
            {
                // Released in finally, so a failing CREATE does not leave the lock held for later
                // callers.
                _lock.ExitWriteLock();
            }
        }

        public async Task<IEnumerable<UploadTaskDTO>> GetUploadTasks(string userId = null)
        {
            this._lock.EnterReadLock();
            try
            {
                using (var connection = this.GetConnection())
                {
                    var uploadTasks = new Dictionary<string, UploadTaskDTO>();
                    var uploadTaskEvents = new Dictionary<string, List<UploadTaskEventDTO>>();

                    // WHERE 1=1 lets the optional filter be appended with AND whether or not a
                    // user id is given. A null userId returns the tasks of every user.
                    var query = GetUploadTasksQuery + " WHERE 1=1";

                    if (userId != null)
                    {
                        query += " AND task.UserId == @userId";
                    }

                    // Dapper calls the map once per joined row, splitting it into task and event
                    // at the second Id column. The dictionaries group rows by task id: rows
                    // (A,e1), (A,e2) and (B,e3) keep the first A and B task objects and build the
                    // lists A:[e1,e2] and B:[e3].
                    await connection.QueryAsync<UploadTaskDTO, UploadTaskEventDTO, UploadTaskDTO>(
                        sql: query,
                        map: (task, @event) =>
                        {
                            // The first row for a task stores its task object and starts an empty
                            // event list. Later rows for that task only add their event.
                            if (!uploadTasks.TryGetValue(task.Id, out var existingTask))
                            {
                                uploadTasks.Add(task.Id, task);
                                uploadTaskEvents.Add(task.Id, new List<UploadTaskEventDTO>());
                            }

                            if (!uploadTaskEvents.TryGetValue(task.Id, out var taskEvents))
                            {
                                throw new Exception();
                            }

                            taskEvents.Add(@event);

                            return existingTask;
                        },
                        param: new { userId = userId ?? null },
                        splitOn: "Id");

                    // Events are attached only after the query has finished, so each returned task
                    // carries all of its joined events.
                    var results = new List<UploadTaskDTO>();
                    foreach (var pair in uploadTasks)
                    {
                        var task = pair.Value;
                        var events = uploadTaskEvents[task.Id];
                        task.Events = events;
                        results.Add(task);
                    }

                    return results;
                }
            }
            finally
            {
                this._lock.ExitReadLock();
            }
        }

        public async Task AddTask(UploadTaskDTO dto)
        {
            _lock.EnterWriteLock();
            try
            {
                using (var connection = GetConnection())
                {
                    const string query = @"INSERT INTO UploadTasks
                        (Id, UserId, IntegrationServiceId, Payload) VALUES (@Id, @UserId, @IntegrationServiceId, @Payload)";
                    await connection.ExecuteAsync(query, dto);
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Dapper binds the five columns from the dto's same-named properties. A duplicate event Id
        /// makes the insert throw.
        /// </summary>
        public async Task AddTaskEvent(UploadTaskEventDTO dto)
        {
            _lock.EnterWriteLock();
            try
            {
                using (var connection = GetConnection())
                {
                    const string query = @"INSERT INTO UploadTaskEvents
                        (Id, TaskId, EventType, Timestamp, Metadata) VALUES (@Id, @TaskId, @EventType, @Timestamp, @Metadata)";
                    await connection.ExecuteAsync(query, dto);
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
