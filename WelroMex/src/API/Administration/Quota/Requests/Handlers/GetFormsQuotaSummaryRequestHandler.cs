/*
 * Answers the forms quota request. It loads either the expired or the active pools from the quota
 * facade, filters them by Since, sorts them by expiry and cuts a page. The page is then mapped
 * into FormsPoolSummary objects. The query stays lazy until Mapper.Map enumerates it, so
 * filtering, sorting and paging all run inside Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Forms.Throughput;
using PriraTor.WebApps.Forms.Throughput.Queries;
using WelroMex.API.Administration.Quota.Models;
using MediatR;
using IPoolSummary = PriraTor.WebApps.Forms.Throughput.Queries.IPoolSummary;

namespace WelroMex.API.Administration.Quota.Requests.Handlers
{
    public class GetFormsQuotaSummaryRequestHandler : IRequestHandler<GetFormsQuotaSummaryRequest,
        FormsPoolSummary[]>
    {
        private readonly IQuotaFacade _facade;

        /// <summary>
        /// The mapper is built once per type and shared by every handler instance and every call.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        private static IMapper createMapper()
        {
            return new MapperConfiguration(expression =>
            {
                // Active is fixed to true even when Expired asks for expired pools. Total and Used
                // take their values from TotalQuota and UsedQuota.
                expression.CreateMap<IPoolSummary, FormsPoolSummary>()
                    .ForMember(summary => summary.Active, exp => exp.MapFrom(_ => true))
                    .ForMember(summary => summary.Total,
                        exp => exp.MapFrom(summary => summary.TotalQuota))
                    .ForMember(summary => summary.Used, exp => exp.MapFrom(summary => summary.UsedQuota));

                // This conversion turns each pool's date-only Expiry into a DateTime at midnight
                // with unspecified kind, which carries no time zone.
                expression.CreateMap<NodaTime.LocalDate, DateTime>().ConvertUsing(date => date.ToDateTimeUnspecified());
            }).CreateMapper();
        }


        public GetFormsQuotaSummaryRequestHandler(IQuotaFacade facade)
        {
            _facade = facade;
        }

        public async Task<FormsPoolSummary[]> Handle(GetFormsQuotaSummaryRequest request,
            CancellationToken cancellationToken)
        {
            var pools = await getPools(request);

            var poolSummaries = Mapper.Map<FormsPoolSummary[]>(pools);
            return poolSummaries;
        }

        private async Task<IEnumerable<IPoolSummary>> getPools(GetFormsQuotaSummaryRequest request)
        {
            IEnumerable<IPoolSummary> pools = request.Expired
                ? await _facade.ExpiredPools()
                : await _facade.ActivePools();
            // The filter runs before the page is cut, so Skip and Take count only pools after
            // Since.
            if (request.Since.HasValue)
            {
                // Since first becomes a date in the server's local time zone, and then only pools
                // whose expiry is strictly later are kept. A pool that expires on that same local
                // date is dropped.
                pools = pools.Where(p => p.Expiry > NodaTime.LocalDate.FromDateTime(request.Since.Value.LocalDateTime));
            }

            // Pools are sorted by expiry, earliest first. A Take of 5 gives 5, while 0, a negative
            // value or 50 gives 20. LINQ's Skip treats a negative count as 0.
            pools = pools.OrderBy(summary => summary.Expiry).Skip(request.Skip)
                .Take(request.Take > 0 && request.Take <= 20
                    ? request.Take
                    : 20);

            return pools;
        }
    }
}
