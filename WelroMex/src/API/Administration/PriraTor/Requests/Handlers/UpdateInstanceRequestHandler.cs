/*
 * Updates a server instance by mapping the client payload to the server type, then reads the
 * instance back. The response is built from what the server returns after the update, not from the
 * payload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;
using Instance = WelroMex.API.Administration.PriraTorServer.Models.Instance;
using ServerInstance = PriraTor.WebApps.Integrations.PriraTor.Instance;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class UpdateInstanceRequestHandler : IRequestHandler<UpdateInstanceRequest, Instance>
    {
        private static readonly IMapper Mapper = getMapper();

        private readonly IPriraTorServerService _service;

        private static IMapper getMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                // Id is ignored because the payload has none; the target instance is chosen by
                // request.Id, which is passed separately.
                cfg
                    .CreateMap<UpdateInstancePayload, ServerInstance>()
                    .ForMember(instance => instance.Id, expression => expression.Ignore());

                cfg.CreateMap<ServerInstance, Instance>();
            }).CreateMapper();
        }

        public UpdateInstanceRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task<Instance> Handle(UpdateInstanceRequest request, CancellationToken cancellationToken)
        {
            Guid existingId = request.Id;

            await _service.UpdateInstance(existingId, Mapper.Map<ServerInstance>(request.Instance));

            // Re-reading with the same id after the awaited update means the returned instance
            // reflects the server's stored values.
            ServerInstance updated = await _service.GetInstance(existingId);

            return Mapper.Map<Instance>(updated);
        }
    }
}
