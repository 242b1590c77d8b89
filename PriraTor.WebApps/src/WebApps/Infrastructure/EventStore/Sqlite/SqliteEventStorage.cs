/*
 * Gives the shared DbEventStorage base connections to one SQLite file and SQLite's form of the
 * paging clause; the file must hold the tables SqliteEventBootstrapper creates.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Infrastructure.EventStore.Sqlite
{
    /// <summary>
    /// Event storage in a SQLite file made by <see cref="SqliteEventBootstrapper"/>.
    /// </summary>
    public class SqliteEventStorage<TEvent> : DbEventStorage<TEvent> where TEvent : IDomainEvent
    {
        private readonly string _dbFile;

        public SqliteEventStorage(string dbFile)
        {
            _dbFile = dbFile;
        }

        protected override DbConnection CreateConnection() => new SqliteConnection($"Data Source={_dbFile}");

        /// <summary>
        /// SQLite puts the limit before the offset; with take 10 and skip 20 it returns rows 21 to
        /// 30.
        /// </summary>
        protected override string Page(string orderedSelect) => orderedSelect + " LIMIT @take OFFSET @skip";
    }
}
