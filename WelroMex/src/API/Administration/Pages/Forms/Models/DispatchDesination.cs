/*
 * Dispatch destination holding campaign, form and page ids, identified by the dispatch TypeId
 * string.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class DispatchDesination : Destination
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputConfiguration.Dispatch"; }
        }
        public string CampaignId { get; set; }
        public string FormId { get; set; }
        public string PageId { get; set; }
    }
}
