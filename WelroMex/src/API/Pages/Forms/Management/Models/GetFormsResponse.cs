/*
 * One page of forms with its limit, offset and total count, plus summaries of their campaigns.
 */
namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class GetFormsResponse
    {
        public long Limit { get; set; }
        public long Offset { get; set; }
        public Form[] Forms { get; set; }
        public CampaignSummary[] Campaigns { get; set; }
        public long Total { get; set; }
    }
}
