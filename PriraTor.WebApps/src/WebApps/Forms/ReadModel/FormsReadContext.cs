/*
 * Defines the SQLite schema of the forms read model and the record types stored in it. Each
 * context instance is configured from its own connection string in OnConfiguring, and the handlers
 * create and dispose one per operation. OnModelCreating maps each of the five record types to its
 * table with an application-assigned key, and adds indexes on Forms, Submissions and Campaigns.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.Forms.ReadModel
{
    /// <summary>
    /// The SQLite read model of the forms domain, made from its events by <see cref="SqliteReadModel"/>.
    /// Times are kept as UTC <see cref="DateTime"/>s, which SQLite compares and orders as text.
    /// </summary>
    public class FormsReadContext : DbContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// No options are taken here; the provider and the connection come only from OnConfiguring.
        /// </summary>
        public FormsReadContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<FormRecord> Forms { get; set; }

        public DbSet<SubmissionRecord> Submissions { get; set; }

        public DbSet<CampaignRecord> Campaigns { get; set; }

        public DbSet<PaymentRecord> Payments { get; set; }

        public DbSet<ProjectedEvent> ProjectedEvents { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keys are ValueGeneratedNever because record ids are the aggregate ids carried by the
            // events. The PageId, Token and CampaignId indexes serve the filters in the form
            // queries and the campaign counts.
            modelBuilder.Entity<FormRecord>(form =>
            {
                form.ToTable("Forms");
                form.HasKey(f => f.Id);
                form.Property(f => f.Id).ValueGeneratedNever();
                form.HasIndex(f => f.PageId);
                form.HasIndex(f => f.Token);
                form.HasIndex(f => f.CampaignId);
            });
            modelBuilder.Entity<SubmissionRecord>(submission =>
            {
                submission.ToTable("Submissions");
                submission.HasKey(s => s.Id);
                submission.Property(s => s.Id).ValueGeneratedNever();
                // Indexed by form so that a form's submissions can be found.
                submission.HasIndex(s => s.FormId);
            });
            modelBuilder.Entity<CampaignRecord>(campaign =>
            {
                campaign.ToTable("Campaigns");
                campaign.HasKey(c => c.Id);
                campaign.Property(c => c.Id).ValueGeneratedNever();
                // Supports the per-page campaign listing.
                campaign.HasIndex(c => c.PageId);
            });
            modelBuilder.Entity<PaymentRecord>(payment =>
            {
                payment.ToTable("Payments");
                payment.HasKey(p => p.Id);
                payment.Property(p => p.Id).ValueGeneratedNever();
            });
            modelBuilder.Entity<ProjectedEvent>(projected =>
            {
                // Its ids are event ids, so the key check is what spots an event delivered a
                // second time.
                projected.ToTable("ProjectedEvents");
                projected.HasKey(p => p.Id);
                projected.Property(p => p.Id).ValueGeneratedNever();
            });
        }
    }

    public class FormRecord
    {
        public Guid Id { get; set; }
        public string PageId { get; set; }
        public Guid? CampaignId { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// A FormStatus value stored as an int; queries compare it with (int)FormStatus constants.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Set from the submitting user when the form is handed in.
        /// </summary>
        public string User { get; set; }
        public string ContactEmail { get; set; }
        public string ContactUserId { get; set; }
        public string RejectionComments { get; set; }
        public string RejectionUserId { get; set; }
        /// <summary>
        /// The three rejection fields are written together; a stored timestamp marks the form as
        /// having been sent back.
        /// </summary>
        public DateTime? RejectionTimestamp { get; set; }
        public Guid? SubmissionId { get; set; }
        /// <summary>
        /// Set when a payment starts for one of the form's submissions.
        /// </summary>
        public Guid? PaymentId { get; set; }
        /// <summary>
        /// Created, Modified and the other times in these records hold UTC values taken from the
        /// event timestamps.
        /// </summary>
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class SubmissionRecord
    {
        public Guid Id { get; set; }
        public Guid FormId { get; set; }
        public string PageId { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// A SubmissionStatus value stored as an int.
        /// </summary>
        public int Status { get; set; }
        public string Error { get; set; }
        public Guid? PaymentId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class CampaignRecord
    {
        public Guid Id { get; set; }
        public string PageId { get; set; }
        public string Name { get; set; }
        public bool Closed { get; set; }
        /// <summary>
        /// UTC; null when the campaign has no expiry.
        /// </summary>
        public DateTime? Expiry { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class PaymentRecord
    {
        public Guid Id { get; set; }
        public Guid SubmissionId { get; set; }
        public Guid FormId { get; set; }
        /// <summary>
        /// A PaymentStatus value stored as an int.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Null until the payment has started.
        /// </summary>
        public Guid? TransactionId { get; set; }
        public string Reason { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// An event already applied, so that one delivered again (by the bus and the catch-up) counts once.
    /// </summary>
    public class ProjectedEvent
    {
        public Guid Id { get; set; }
    }
}
