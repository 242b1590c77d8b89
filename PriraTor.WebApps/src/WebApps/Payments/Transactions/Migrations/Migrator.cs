/*
 * Applies pending migrations to the transaction store named by a connection string, and creates
 * the database when it does not exist yet.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace PriraTor.WebApps.Payments.Transactions.Migrations
{
    /// <summary>
    /// Creates the transaction store or brings its schema up to date.
    /// </summary>
    public class Migrator
    {
        private readonly string _connectionString;
        private readonly ILogger _logger = Log.ForContext<Migrator>();

        public Migrator(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task Migrate()
        {
            // Uses a context of its own, disposed once migration ends. MigrateAsync applies only
            // the migrations the store has not yet recorded.
            using (var context = new TransactionsContext(_connectionString))
            {
                _logger.Debug("Migrating payment transaction store");
                await context.Database.MigrateAsync();
            }
        }
    }
}
