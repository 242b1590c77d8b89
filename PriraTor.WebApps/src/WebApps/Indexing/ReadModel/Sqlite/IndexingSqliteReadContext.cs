using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace PriraTor.WebApps.Indexing.ReadModel.Sqlite
{
    /// <summary>
    /// The read model in a SQLite file. SQLite has no date type that sorts, so times are stored
    /// as their UTC ticks, which keeps comparisons and ordering in the database.
    /// </summary>
    public class IndexingSqliteReadContext : IndexingReadContext
    {
        public IndexingSqliteReadContext(DbContextOptions options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            var converter = new ValueConverter<DateTimeOffset, long>(value => value.UtcTicks, ticks => new DateTimeOffset(ticks, TimeSpan.Zero));
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(type => type.GetProperties()))
            {
                if (property.ClrType == typeof(DateTimeOffset) || property.ClrType == typeof(DateTimeOffset?))
                {
                    property.SetValueConverter(converter);
                }
            }
        }
    }
}
