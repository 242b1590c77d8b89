/*
 * Open or closed state of a campaign. Open is value zero, so it is the default.
 */
namespace WelroMex.API.Pages.Forms.Management.Models
{
    public enum CampaignStatus
    {
        Open,
        Closed
    }
}
