/*
 * Maps the read model's DTOs onto tables for EF Core. Most foreign keys are shadow properties
 * named by string, such as QueueId, FileId, ItemId, ParentJobId and StageRowId, so the DTOs carry
 * navigations and not key columns. After the mapping, value generation is switched off for every
 * Guid key column. The class is abstract, and a subclass passes in the DbContextOptions through
 * the protected constructor.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// The indexing read model: queues, their items with files and claims, and the pre-processing
    /// and processing runs of each item, as projected from the indexing event store.
    /// </summary>
    public abstract class IndexingReadContext : DbContext
    {
        protected IndexingReadContext(DbContextOptions options) : base(options)
        {
        }

        public DbSet<QueueDto> Queues { get; set; }

        public DbSet<ItemDto> Items { get; set; }

        public DbSet<PreProcessorDto> PreProcessors { get; set; }

        public DbSet<ProcessorDto> Processors { get; set; }

        public DbSet<ProjectionPositionDto> Positions { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<QueueDto>(queue =>
            {
                queue.ToTable("Queues");
                queue.HasKey(q => q.Id);
                // The index serves lookups of queues by type, as QueuesQuery does with its Types
                // filter.
                queue.HasIndex(q => q.TypeId);
                queue.HasMany(q => q.Items).WithOne(i => i.Queue).HasForeignKey("QueueId");
            });

            // FileDto has no DbSet property, so code reaches it through Set<FileDto>().
            modelBuilder.Entity<FileDto>(file =>
            {
                file.ToTable("Files");
                file.HasKey(f => f.Id);
            });

            // Claims are keyed by the shadow ItemId alone, so an item has at most one claim row.
            modelBuilder.Entity<ClaimedDto>(claim =>
            {
                claim.ToTable("Claims");
                claim.Property<System.Guid>("ItemId");
                claim.HasKey("ItemId");
            });

            modelBuilder.Entity<ItemDto>(item =>
            {
                item.ToTable("Items");
                item.HasKey(i => i.Id);
                // WithMany has no navigation, so several items may point to the same file row.
                item.HasOne(i => i.File).WithMany().HasForeignKey("FileId");
                // Deleting an item row deletes its claim row too.
                item.HasOne(i => i.Claimed).WithOne().HasForeignKey<ClaimedDto>("ItemId").OnDelete(DeleteBehavior.Cascade);
                item.HasMany(i => i.PreProcessors).WithOne(p => p.Item).HasForeignKey("ItemId");
                item.HasMany(i => i.Processors).WithOne(p => p.Item).HasForeignKey("ItemId");
            });

            modelBuilder.Entity<PreProcessorDto>(preProcessor =>
            {
                preProcessor.ToTable("PreProcessors");
                preProcessor.HasKey(p => p.Id);
                preProcessor.HasMany(p => p.Stages).WithOne(s => s.PreProcessor).HasForeignKey("PreProcessorId");
                // ParentJobId stays null for pre-processors of items that no job split off.
                preProcessor.HasOne(p => p.Parent).WithMany(j => j.Children).HasForeignKey("ParentJobId").IsRequired(false);
            });

            modelBuilder.Entity<PreProcessorStageDto>(stage =>
            {
                stage.ToTable("PreProcessorStages");
                stage.HasKey(s => s.Id);
                // StageRowId points to the stage row's own Id, not to its StageId.
                stage.HasMany(s => s.Jobs).WithOne(j => j.Stage).HasForeignKey("StageRowId");
            });

            modelBuilder.Entity<PreProcessorJobDto>(job =>
            {
                job.ToTable("PreProcessorJobs");
                job.HasKey(j => j.Id);
            });

            modelBuilder.Entity<ProcessorDto>(processor =>
            {
                processor.ToTable("Processors");
                processor.HasKey(p => p.Id);
                // Processor stages have no navigation back to their processor; the link is only
                // the shadow ProcessorId.
                processor.HasMany(p => p.Stages).WithOne().HasForeignKey("ProcessorId");
            });

            modelBuilder.Entity<ProcessorStageDto>(stage =>
            {
                stage.ToTable("ProcessorStages");
                stage.HasKey(s => s.Id);
            });

            modelBuilder.Entity<ProjectionPositionDto>(position =>
            {
                position.ToTable("Positions");
                position.HasKey(p => p.Name);
            });

            // Every key is the id of what it stands for (an aggregate, a job, a file), so rows found
            // through a navigation are new rows, not updates.
            foreach (var key in modelBuilder.Model.GetEntityTypes().Select(type => type.FindPrimaryKey()))
            {
                // This covers the shadow ItemId key of Claims as well; Positions is keyed by a
                // string name and is left alone.
                foreach (var property in key.Properties.Where(p => p.ClrType == typeof(System.Guid)))
                    property.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never;
            }
        }
    }
}
