/*
 * Deletes an instance by passing the request id to the integration service's RemoveInstance and
 * returning MediatR's Unit, so the controller has no value to send back. No existence check
 * happens in this handler.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Integrations.PriraTor;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class DeleteInstanceRequestHandler: IRequestHandler<DeleteInstanceRequest, Unit>
    {
        private readonly IPriraTorServerService _service;

        public DeleteInstanceRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task<Unit> Handle(DeleteInstanceRequest request, CancellationToken cancellationToken)
        {
            await _service.RemoveInstance(request.Id);
            return Unit.Value;
        }
    }
}
