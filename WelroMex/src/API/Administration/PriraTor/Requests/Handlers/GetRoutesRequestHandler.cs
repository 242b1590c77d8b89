/*
 * Fetches the routes of one instance from the server service and maps them to the client Route
 * model.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class GetRoutesRequestHandler : IRequestHandler<GetRoutesRequest, Route[]>
    {
        /// <summary>
        /// The only map configured converts a Guid into a string in the hyphenated D form: 32 hex
        /// digits grouped 8-4-4-4-12.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        private readonly IPriraTorServerService _service;

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg
                    .CreateMap<Guid, string>()
                    .ConvertUsing(guid => guid.ToString("D"));
            }).CreateMapper();
        }

        public GetRoutesRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task<Route[]> Handle(GetRoutesRequest request, CancellationToken cancellationToken)
        {
            // The instance id and cancellation token pass straight to the service; the mapper runs
            // only after the awaited call returns.
            IEnumerable<WelroMex.PriraTorServer.Route> routes = await _service.GetRoutes(request.InstanceId, cancellationToken);
            return Mapper.Map<Route[]>(routes);
        }
    }
}
