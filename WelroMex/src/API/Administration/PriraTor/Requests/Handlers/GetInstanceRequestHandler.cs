/*
 * Fetches one instance by Id from the server service and converts it from the integration Instance
 * type to the API Instance model.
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
    public class GetInstanceRequestHandler : IRequestHandler<GetInstanceRequest, Instance>
    {
        private readonly IPriraTorServerService _service;

        /// <summary>
        /// Static and built once, it holds a single map from the integration Instance to the API
        /// Instance. The alias above makes the bare name Instance mean the API model.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<global::PriraTor.WebApps.Integrations.PriraTor.Instance, API.Administration.PriraTorServer.Models.Instance>()).CreateMapper();
        }

        public GetInstanceRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task<Instance> Handle(GetInstanceRequest request, CancellationToken cancellationToken)
        {
            var instance = await _service.GetInstance(request.Id);

            // The service result goes straight to the mapper, with no not-found check in this
            // handler.
            return Mapper.Map<Instance>(instance);
        }
    }
}
