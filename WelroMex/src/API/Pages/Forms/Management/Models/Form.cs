/*
 * A form as returned by the management API, with its status, optional rejection and contact.
 */
using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class Form
    {
        public Guid Id { get; set; }
        public Guid? CampaignId { get; set; }
        public string User { get; set; }
        public string Token { get; set; }
        public FormStatus Status { get; set; }
        public Rejection Rejection { get; set; }
        public Contact Contact { get; set; }
        /// <summary>
        /// Created and Modified default to the current UTC time when the object is constructed.
        /// </summary>
        public DateTimeOffset Created { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset Modified { get; set; } = DateTimeOffset.UtcNow;
    }
}
