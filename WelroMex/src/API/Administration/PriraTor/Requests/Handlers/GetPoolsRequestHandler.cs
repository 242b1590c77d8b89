/*
 * Builds the pool list response entirely from cached settings, without any external call. The
 * pools are mapped as they stand. The instances are the distinct member identifiers of all pools,
 * matched against the cached server list and then mapped with the same AutoMapper profile.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.API.Administration.PriraTorServer.Models;
using WelroMex.Administration;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class GetPoolsRequestHandler : IRequestHandler<GetPoolsRequest, GetPoolsResponse>
    {
        /// <summary>
        /// Built once per type from the profile and shared by every handler instance.
        /// </summary>
        private static IMapper Mapper = createMapper();

        private static IMapper createMapper()
        {
            return new MapperConfiguration(expression =>
            {
                expression.AddProfile<AdministrationPriraTorServerProfile>();
            }).CreateMapper();
        }

        private readonly SettingsManager _settingsManager;

        public GetPoolsRequestHandler(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public Task<GetPoolsResponse> Handle(GetPoolsRequest request, CancellationToken cancellationToken)
        {
            List<PriraTorServerPool> pools = _settingsManager.Cached.PriraTorServerPool;

            // A null Members list counts as empty. The join is inner, so an identifier with no
            // cached server is dropped. For example, members {1,2} and {2,3} with servers 1 and 2
            // give distinct ids 1, 2 and 3, which yield instances 1 and 2.
            return Task.FromResult(
                new GetPoolsResponse
                {
                    Pools = Mapper.Map<Pool[]>(pools),
                    Instances = Mapper.Map<Instance[]>
                    (
                        pools
                           .SelectMany(p => p.Members ?? Enumerable.Empty<Guid>())
                           .Distinct()
                           .Join(_settingsManager.Cached.PriraTorServer,
                               s => s,                 
                               instance => instance.Id,
                               (s, instance) => instance) 
                    )
                }
               );
        }
    }
}
