/*
 * Builds the admin view of page groups. Each stored group is copied into a GroupModel with its
 * name and move-items settings. Each page reference in that group is resolved against the full
 * page list before it is added, and references that match no page are dropped silently. Pages the
 * service reports as ungrouped are listed separately after all groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.Models.Administration.Pages;
using WelroMex.Pages;
using MediatR;
using Group = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Group;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class GetAppPageGroupsHandler
    {
        public class Handler : IRequestHandler<GetAppPageGroupsRequest, AdminAppPageGroupsModel>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<AdminAppPageGroupsModel> Handle(GetAppPageGroupsRequest request, CancellationToken cancellationToken)
            {
                var model = new AdminAppPageGroupsModel();

                IEnumerable<Group> groupList = _pageService.GetGroups();
                IEnumerable<IAppPage> ungroupedList = _pageService.GetUngroupedPages();

                foreach (Group eachGroup in groupList)
                {
                    var x = new GroupModel
                    {
                        GroupName = eachGroup.GroupName,
                        EnableMoveItems = eachGroup.EnableMoveItems,
                        MoveItemsName = eachGroup.MoveItemsName
                    };

                    foreach (var p in eachGroup.Pages)
                    {
                        // GetPages is called again for every page reference, so the work grows
                        // with the number of references times the number of pages. SingleOrDefault
                        // throws if two pages share an id; no match gives null, and the reference
                        // is skipped.
                        IAppPage page = _pageService.GetPages().SingleOrDefault(pg => pg.Id == p.Identifier);
                        if (page != null)
                        {
                            x.Pages.Add(new GroupPageModel(page));
                        }
                    }
                    // Groups and each GroupModel's Pages are added to without being created here,
                    // so their constructors must supply non-null lists.
                    model.Groups.Add(x);
                }

                // UngroupedPages is given a fresh list before filling, and pages are added in the
                // order the service returns them.
                model.UngroupedPages = new List<GroupPageModel>();
                ungroupedList.ToList()
                    .ForEach(p =>
                    {
                        model.UngroupedPages.Add(new GroupPageModel(p));
                    });

                return model;
            }
        }
    }
}
