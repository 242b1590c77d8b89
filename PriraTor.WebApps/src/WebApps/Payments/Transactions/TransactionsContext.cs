using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// The SQLite transaction store; its schema comes from PriraTor.WebApps.Payments.Transactions.Migrations.
    /// </summary>
    public class TransactionsContext : DbContext
    {
        private readonly string _connectionString;

        public TransactionsContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<TransactionRecord> Transactions { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TransactionRecord>(transaction =>
            {
                transaction.ToTable("Transactions");
                transaction.HasKey(t => t.Id);
                transaction.Property(t => t.Id).ValueGeneratedNever();
                // SQLite cannot order by a DateTimeOffset, so it is kept as a number that sorts in time order.
                transaction.Property(t => t.Timestamp).HasConversion(new DateTimeOffsetToBinaryConverter());
                transaction.Property(t => t.Type).HasConversion<string>();
                transaction.HasIndex(t => t.Timestamp);
            });
        }
    }
}
