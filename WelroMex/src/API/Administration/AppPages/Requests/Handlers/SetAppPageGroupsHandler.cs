/*
 * Saves the page grouping sent by the admin client. Each incoming group is rebuilt as a stored
 * Group with its name, its move-items settings and only the identifiers of its pages. The whole
 * list then goes to UpdateGroups in a single call. The request's model is returned as the
 * response, and a null model skips the update and returns null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Models.Administration.Pages;
using WelroMex.Pages;
using MediatR;
using Group = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Group;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class SetAppPageGroupsHandler
    {
        public class Handler : IRequestHandler<SetAppPageGroupsRequest, AdminAppPageGroupsModel>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<AdminAppPageGroupsModel> Handle(SetAppPageGroupsRequest request, CancellationToken cancellationToken)
            {
                AdminAppPageGroupsModel appPageGroupsModel = request.AdminAppPageGroupsModel;
                if (appPageGroupsModel != null)
                {
                    var groups = new List<Group>();
                    foreach (var group in appPageGroupsModel.Groups)
                    {
                        groups.Add(new Group()
                        {
                            Pages = group.Pages.Select(p => new Group.Page() { Identifier = p.Identifier }).ToList(),
                            EnableMoveItems = group.EnableMoveItems,
                            GroupName = group.GroupName,
                            MoveItemsName = group.MoveItemsName
                        });
                    }
                    _pageService.UpdateGroups(groups);
                }
                return appPageGroupsModel;
            }
        }
    }
}
