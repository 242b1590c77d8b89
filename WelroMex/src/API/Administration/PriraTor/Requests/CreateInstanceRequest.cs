/*
 * Wraps the create payload as a MediatR request whose handler answers with the created Instance as
 * read back from the service.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class CreateInstanceRequest: IRequest<Instance>
    {
        public UpdateInstancePayload Instance { get; }

        public CreateInstanceRequest(UpdateInstancePayload instance)
        {
            Instance = instance;
        }
    }
}
