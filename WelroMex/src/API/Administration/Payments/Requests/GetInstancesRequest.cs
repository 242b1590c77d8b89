/*
 * Request with no parameters, whose handler returns an array of instance summaries.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    internal class GetInstancesRequest : IRequest<InstanceSummaryModel[]>
    {
    }
}
