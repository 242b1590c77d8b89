/*
 * Empty mediator message asking the handler for the page-group configuration.
 */
using WelroMex.Models.Administration.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class GetAppPageGroupsRequest : IRequest<AdminAppPageGroupsModel>
    {
        public GetAppPageGroupsRequest()
        {
        }
    }
}
