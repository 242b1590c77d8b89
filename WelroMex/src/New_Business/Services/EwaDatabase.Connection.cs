using Microsoft.Data.Sqlite;

namespace WelroMex.New_Business.Services
{
    public partial class EwaDatabase
    {
        /// <summary>
        /// An open connection to the database file; SQLite creates the file on first open.
        /// </summary>
        private SqliteConnection GetConnection()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder {DataSource = _dbFile}.ToString());
            connection.Open();
            return connection;
        }
    }
}
