/*
 * Mediator message carrying a page-group configuration to save. The handler replies with the same
 * model type, and a null argument is stored unchecked.
 */
using WelroMex.Models.Administration.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class SetAppPageGroupsRequest : IRequest<AdminAppPageGroupsModel>
    {
        public SetAppPageGroupsRequest(AdminAppPageGroupsModel adminAppPageGroupsModel)
        {
            AdminAppPageGroupsModel = adminAppPageGroupsModel;
        }
        public AdminAppPageGroupsModel AdminAppPageGroupsModel { get; }
    }

}
