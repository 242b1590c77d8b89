/*
 * Page-wide counts of active, pending and approved forms, together with a summary for each
 * campaign on the page.
 */
using PriraTor.WebApps.Forms.Queries;
using System.Collections.Generic;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class GetSummaryResponse
    {
        public long Active { get; set; }
        public long Pending { get; set; }
        public long Approved { get; set; }
        public IEnumerable<Models.CampaignSummary> Campaigns { get; set; }
    }
}
