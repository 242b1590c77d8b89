/*
 * Body for updating a campaign's name and optional expiry.
 */
using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class UpdateCampaignRequestPayload
    {
        public string Name { get; set; }
        public DateTimeOffset? Expiry { get; set; }
    }
}
