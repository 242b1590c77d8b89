/*
 * Request with no parameters, whose handler returns summaries of the provider types.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetProvidersRequest : IRequest<ProviderSummaryModel[]>
    {
    }
}
