/*
 * Fetches one quick-link page by id from the settings manager's cached page list and maps it to
 * the administration model. The lookup considers only pages of the quick-link kind. It throws
 * AppPageNotFoundException when none matches, so Map is never handed null.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using WelroMex.API.Administration.Pages.QuickLinks.Models;
using WelroMex.Administration;
using WelroMex.Pages;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Pages.QuickLinks.Requests
{
    public static class GetQuickLinkPage
    {
        public class Request : IRequest<QuickLinkPage>
        {
            public string Id { get; }

            public Request(string id)
            {
                Id = id;
            }
        }

        public class Handler : IRequestHandler<Request, QuickLinkPage>
        {
            private readonly SettingsManager _settings;
            private readonly ILogger _logger = Log.ForContext<Handler>();
            /// <summary>
            /// Built once per type from the quick-link profile, which the create and update
            /// handlers also use to map in the opposite direction, from model to page.
            /// </summary>
            static readonly IMapper Mapper = getMapper();

            public Handler(SettingsManager settings)
            {
                _settings = settings;
            }

            public Task<QuickLinkPage> Handle(Request request, CancellationToken cancellationToken)
            {
                var page = getPage(request);

                return Task.FromResult(Mapper.Map<QuickLinkPage>(page));
            }

            private static IMapper getMapper()
            {
                return new MapperConfiguration(cfg =>
                    cfg.AddProfile<AdministrationQuickLinkPageProfile>()).CreateMapper();
            }

            QLAPage getPage(Request request)
            {
                // An id that belongs to a page of another kind is filtered out here and reported
                // as not found.
                var page = _settings.Cached.AppPages.OfType<QLAPage>().FirstOrDefault(p => p.Id == request.Id);
                if (page is null)
                {
                    throw new AppPageNotFoundException(request.Id);
                }

                return page;
            }
        }
    }
}
