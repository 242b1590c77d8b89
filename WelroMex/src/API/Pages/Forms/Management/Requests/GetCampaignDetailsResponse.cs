/*
 * Declares a campaign details response type that carries no members.
 */
using WelroMex.API.Pages.Forms.Management.Models;
using WelroMex.API.Pages.Forms.Management.Requests;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class GetCampaignDetailsResponse
    {
    }
}
