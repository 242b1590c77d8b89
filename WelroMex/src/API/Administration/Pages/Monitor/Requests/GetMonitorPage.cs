/*
 * Returns the administration model of one monitoring page, looked up by id in the settings
 * manager's cached page list. A mapper built once from the monitoring-page profile converts it.
 * The result of FirstOrDefault goes straight to Map, and that result is null when no page of this
 * kind matches.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using WelroMex.API.Administration.Pages.Monitor.Models;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.Pages.Monitor.Requests
{
    public static class GetMonitorPage
    {
        public class Request : IRequest<MonitorPage>
        {
            public string PageId { get; }

            public Request(string pageId)
            {
                PageId = pageId;
            }
        }

        public class Handler : IRequestHandler<Request, MonitorPage>
        {
            private readonly SettingsManager _manager;
            static IMapper createMapper()
            {
                return new MapperConfiguration(expression =>
                {
                    expression.AddProfile<AdministrationMonitorPageProfile>();
                }).CreateMapper();
            }

            public Handler(SettingsManager manager)
            {
                _manager = manager;
            }
            public Task<MonitorPage> Handle(Request request, CancellationToken cancellationToken)
            {
                // Reads the cached settings rather than loading them again, and only pages of the
                // monitoring kind are compared by id.
                var page = _manager.Cached.AppPages.OfType<MTFPage>().FirstOrDefault(p => p.Id == request.PageId);
                return Task.FromResult(Mapper.Map<MonitorPage>(page));
            }
            /// <summary>
            /// Declared after the methods but still initialised once at type initialisation, before
            /// any Handle call can use it.
            /// </summary>
            static readonly IMapper Mapper = createMapper();
        }
    }
}
