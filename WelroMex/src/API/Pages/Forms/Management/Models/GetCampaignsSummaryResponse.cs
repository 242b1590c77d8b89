/*
 * Campaign summaries result; only code in the same assembly can set the array.
 */
namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class GetCampaignsSummaryResponse
    {
        public CampaignSummary[] Campaigns { get; internal set; }
    }
}
