/*
 * Lists the instances the server service reports and converts them into an array of API Instance
 * models.
 */
using AutoMapper;
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Instance = WelroMex.API.Administration.PriraTorServer.Models.Instance;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class GetInstancesRequestHandler : IRequestHandler<GetInstancesRequest, Instance[]>
    {
        private readonly IPriraTorServerService _service;

        /// <summary>
        /// Uses the same single-map configuration as the single-instance handler. AutoMapper
        /// applies it to each element when mapping to Instance[].
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<global::PriraTor.WebApps.Integrations.PriraTor.Instance, API.Administration.PriraTorServer.Models.Instance>()).CreateMapper();
        }

        public GetInstancesRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        /// <summary>
        /// Runs synchronously. GetInstances is called without await, and the mapped array is
        /// wrapped in a completed task, so the cancellation token is never used.
        /// </summary>
        public Task<Instance[]> Handle(GetInstancesRequest request, CancellationToken cancellationToken)
        {
            return Task.FromResult(Mapper.Map<Instance[]>(_service.GetInstances()));
        }
    }
}
