/*
 * Carries the posted instance model from the create endpoint to its handler, which answers with an
 * instance summary.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class CreateInstanceRequest : IRequest<InstanceSummaryModel>
    {
        public CreateInstanceRequest(CreateInstanceModel provider)
        {
            Provider = provider;
        }

        public CreateInstanceModel Provider { get; }
    }
}
