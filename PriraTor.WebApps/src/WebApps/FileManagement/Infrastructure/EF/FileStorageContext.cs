/*
 * Maps the file index onto three SQLite tables: one row per file, with its attachments and
 * artefacts as child rows linked by FileId. Each context opens the database named by its
 * constructor's connection string, and the model built here has to match the tables, keys and
 * indexes of the Initial migration.
 */
using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.FileManagement.Infrastructure.EF
{
    /// <summary>
    /// The SQLite index of the file storage; its schema comes from the migrations beside it.
    /// </summary>
    public class FileStorageContext : DbContext
    {
        private readonly string _connectionString;

        public FileStorageContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<FileRecord> Files { get; set; }

        public DbSet<AttachmentRecord> Attachments { get; set; }

        public DbSet<ArtefactRecord> Artefacts { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FileRecord>(file =>
            {
                file.ToTable("Files");
                file.HasKey(f => f.Id);
                // The id of a file row is set before it is inserted; the database never generates
                // it.
                file.Property(f => f.Id).ValueGeneratedNever();
                file.HasIndex(f => f.SubjectName);
                // Deleting a file row also deletes its attachment and artefact rows, matching the
                // cascade foreign keys in the migration; the content on disk is not removed by
                // this.
                file.HasMany(f => f.Attachments).WithOne().HasForeignKey(a => a.FileId).OnDelete(DeleteBehavior.Cascade);
                file.HasMany(f => f.Artefacts).WithOne().HasForeignKey(a => a.FileId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AttachmentRecord>(attachment =>
            {
                attachment.ToTable("Attachments");
                attachment.HasKey(a => a.Id);
                // Ids are made by the storage, so a new row reached through its file is inserted.
                attachment.Property(a => a.Id).ValueGeneratedNever();
            });

            modelBuilder.Entity<ArtefactRecord>(artefact =>
            {
                artefact.ToTable("Artefacts");
                artefact.HasKey(a => a.Id);
                artefact.Property(a => a.Id).ValueGeneratedNever();
            });
        }
    }
}
