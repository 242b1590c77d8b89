/*
 * A MediatR request for every capture pool, answered by handing it straight to the repository.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace PriraTor.WebApps.Capture.Throughput.Queries
{
    /// <summary>
    /// Every capture pool, expired ones included.
    /// </summary>
    public class GetPoolsQuery : IRequest<IEnumerable<IThroughputPool>>
    {
    }

    public class GetPoolsQueryHandler : IRequestHandler<GetPoolsQuery, IEnumerable<IThroughputPool>>
    {
        private readonly ThroughputRepository _repository;

        public GetPoolsQueryHandler(ThroughputRepository repository)
        {
            _repository = repository;
        }

        public async Task<IEnumerable<IThroughputPool>> Handle(GetPoolsQuery request, CancellationToken cancellationToken)
        {
            // The repository returns the pools ordered by expiry date, expired ones included;
            // nothing is filtered here.
            return await _repository.GetPools(cancellationToken);
        }
    }
}
