using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    /// <summary>
    /// Totals for one campaign, shown in both the forms list and the page summary.
    /// </summary>
    public class CampaignSummary
    {
        /// <summary>
        /// Campaign id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Campaign name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Number of active forms assigned to the campaign
        /// </summary>
        public long Active { get; set; }
        /// <summary>
        /// Number of forms from campaign awaiting approval
        /// </summary>
        public long Pending { get; set; }
        /// <summary>
        /// Mapped from the query layer's campaign status.
        /// </summary>
        public CampaignStatus Status { get; set; }
        /// <summary>
        /// Null when the campaign has no expiry.
        /// </summary>
        public DateTimeOffset? Expiry { get; set; }
        /// <summary>
        /// Number of forms from the campaign that have been approved.
        /// </summary>
        public long Approved { get; set; }
    }
}
