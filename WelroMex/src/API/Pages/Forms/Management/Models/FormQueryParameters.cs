/*
 * Filters and paging for listing forms: optional campaign, time window, statuses, token and user
 * name. Limit defaults to 20 and Offset to 0, so an unset query asks for a first page of 20.
 */
using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class FormQueryParameters
    {
        public Guid? CampaignId { get; set; }
        public DateTimeOffset? Before { get; set; }
        public DateTimeOffset? After { get; set; }
        public long Limit { get; set; } = 20;
        public long Offset { get; set; }
        public FormStatus[] Status { get; set; }
        public string Token { get; set; } = null;
        public string Username { get; set; } = null;
    }
}
