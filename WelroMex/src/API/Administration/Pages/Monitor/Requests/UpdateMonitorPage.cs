/*
 * Updates a monitoring page in the cached settings and saves them. Handle runs the monitor path
 * check against the allowed paths, then the id-conflict guard, then the in-place mapping, and
 * saves only when none of these threw. A request rejected by the guard or for a missing page
 * therefore neither writes settings nor changes the cached page.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Administration;
using WelroMex.API.Administration.Pages.Monitor.Models;
using WelroMex.Pages;
using FluentValidation;
using MediatR;

namespace WelroMex.API.Administration.Pages.Monitor.Requests
{
    public static class UpdateMonitorPage
    {
        public class Request : IRequest
        {
            public string Id { get; }
            public MonitorPage Page { get; }

            public Request(string id, MonitorPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
            }
        }

        private class Handler : IRequestHandler<Request>
        {
            /// <summary>
            /// Built once per type from the monitor-page profile and shared by all handler
            /// instances.
            /// </summary>
            private static readonly IMapper Mapper = getMapper();

            private static IMapper getMapper()
            {
                return new MapperConfiguration(expression => { expression.AddProfile<AdministrationMonitorPageProfile>(); })
                    .CreateMapper();
            }

            private readonly SettingsManager _settings;

            public Handler(SettingsManager settings)
            {
                _settings = settings;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                CreateMonitorPage.HasValidMonitorPaths(request.Page.Observee, _settings.Cached.MTFAllowedPaths);
                guard(request);
                update(request);
                await _settings.Save();
                return Unit.Value;
            }

            private void update(Request request)
            {
                // The page is looked up by the id in the request, not the id in the posted model,
                // so a rename finds the page under its old id.
                var page = _settings.Cached.AppPages.OfType<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring.MTFPage>()
                    .FirstOrDefault(appPage => appPage.Id == request.Id);
                if (page == null)
                {
                    throw new System.InvalidOperationException("Cannot update page that is not an MTF page");
                }

                Mapper.Map<MonitorPage, PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring.MTFPage>(request.Page,
                    page);
            }


            private void guard(Request request)
            {
                // A conflict exists only when the posted id differs from the request id and some
                // page of any kind already uses the posted id. Example: request "a" with model "b"
                // is rejected when a page "b" exists, while model "a" skips the check.
                if (request.Id != request.Page.Id && _settings.Cached.AppPages.Any(p => p.Id == request.Page.Id))
                {
                    throw new ConflictingPageException(request.Id);
                }
            }
        }
    }
}
