/*
 * Creates a PriraTor instance through the integration service. The API payload is mapped to the
 * integration Instance type and passed to CreateInstance; the returned id is then used to fetch
 * the stored instance, which is mapped back to the API model. Both maps live in one static
 * AutoMapper mapper built once for the type and shared by every handler instance.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class CreateInstanceRequestHandler: IRequestHandler<CreateInstanceRequest, Instance>
    {
        private readonly global::PriraTor.WebApps.Integrations.PriraTor.IPriraTorServerService _service;

        private static readonly IMapper Mapper = createMapper();

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                // Id is left unmapped, so the object sent to CreateInstance keeps its default Id
                // and the real id comes from the service's return value.
                cfg.CreateMap<UpdateInstancePayload, global::PriraTor.WebApps.Integrations.PriraTor.Instance>()
                    .ForMember(i => i.Id, c => c.Ignore());
                cfg.CreateMap<global::PriraTor.WebApps.Integrations.PriraTor.Instance, Instance>();
            }).CreateMapper();
        }

        public CreateInstanceRequestHandler(global::PriraTor.WebApps.Integrations.PriraTor.IPriraTorServerService service)
        {
            _service = service;
        }
        
        public async Task<Instance> Handle(CreateInstanceRequest request, CancellationToken cancellationToken)
        {
            var createdId = await _service.CreateInstance(Mapper.Map<global::PriraTor.WebApps.Integrations.PriraTor.Instance>(request.Instance));
            // Reading the instance back, rather than echoing the payload, makes the response carry
            // what the service actually stored.
            var createdInstance = await _service.GetInstance(createdId);
            return Mapper.Map<Instance>(createdInstance);
        }
    }
}
