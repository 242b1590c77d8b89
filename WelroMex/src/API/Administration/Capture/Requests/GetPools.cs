/*
 * Lists capture throughput pools for the admin API. It sends GetPoolsQuery through the mediator
 * and maps each pool to a CapturePool with quota, usage and expiry. Each pool is flagged expired
 * by checking it against the current license. Unless the request asks for expired pools, flagged
 * pools are filtered out, and IncludesExpired records which choice was made.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Capture.Models;
using PriraTor.WebApps.Capture.Throughput.Queries;
using PriraTor.WebApps.Licensing;
using MediatR;
using NodaTime;

namespace WelroMex.API.Administration.Capture.Requests
{
    using Models = PriraTor.WebApps.Capture.Throughput;

    public static class GetPools
    {
        public class Request : IRequest<CapturePools>
        {
            /// <summary>
            /// When true, expired pools are returned along with live ones. The default of false
            /// returns only pools not flagged expired.
            /// </summary>
            public bool Expired { get; }

            public Request(bool expired = false)
            {
                Expired = expired;
            }
        }

        public class Handler : IRequestHandler<Request, CapturePools>
        {
            private readonly IMediator _mediator;
            private readonly ILicenseManager _licenseManager;

            public Handler(IMediator mediator, ILicenseManager licenseManager)
            {
                _mediator = mediator;
                _licenseManager = licenseManager;
            }

            public async Task<CapturePools> Handle(Request request, CancellationToken cancellationToken)
            {
                var pools = new CapturePools()
                {
                    IncludesExpired = request.Expired
                };

                var all = await getPools();
                pools.Pools = request.Expired ? all : all.Where(p => !p.Expired).ToArray();
                
                return pools;
            }

            private async Task<CapturePool[]> getPools()
            {
                var pools = await _mediator.Send(new GetPoolsQuery());

                return pools.Select(pool => new CapturePool {

                    Id = pool.Id,
                    Quota = pool.Usage.Quota,
                    Expired = hasExpired(pool),
                    Expiry = pool.Expiry.ToDateTimeUnspecified(),
                    Used = pool.Usage.Consumed
                })
                    .ToArray();
            }

            /// <summary>
            /// A pool counts as expired in any of these cases: there is no license, or the license
            /// id is not a Guid; the pool belongs to another license; its expiry is before today;
            /// or its expiry differs from the license's expiry date. So a pool dated to the
            /// license's expiry day and not yet past is live. A pool dated to any other day is
            /// expired, even if that day is in the future.
            /// </summary>
            private bool hasExpired(Models.IThroughputPool pool)
            {
                var license = _licenseManager.License;

                if (license == null || !Guid.TryParse(license?.Id, out var licensed))
                {
                    return true;
                }

                if (pool.License != licensed)
                {
                    return true;
                }

                // Both sides are compared as calendar dates. DateTime.Today uses the server's
                // local clock, and the license expiry's time of day is dropped.
                if (pool.Expiry < LocalDate.FromDateTime(DateTime.Today) || pool.Expiry != LocalDate.FromDateTime(license.Expiry))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
