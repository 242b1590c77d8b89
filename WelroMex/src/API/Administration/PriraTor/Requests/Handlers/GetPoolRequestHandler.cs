/*
 * Looks up a pool by id in SettingsManager's cached settings and returns it mapped to the API Pool
 * model, throwing HttpResponseException with 404 when no pool matches. The work is synchronous, so
 * the result is wrapped in an already completed task. The file also defines the AutoMapper profile
 * behind the handler's static mapper, which additionally holds maps from update payload to stored
 * pool and from API instance to integration instance.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.API.Administration.PriraTorServer.Models;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class GetPoolRequestHandler : IRequestHandler<GetPoolRequest, Pool>
    {
        private readonly SettingsManager _settingsManger;

        public GetPoolRequestHandler(SettingsManager settingsManger)
        {
            _settingsManger = settingsManger;
        }

        public Task<Pool> Handle(GetPoolRequest request, CancellationToken cancellationToken)
        {
            var existingPool = _settingsManger.Cached.PriraTorServerPool.Find(serverPool => serverPool.Id == request.Id);
            if (existingPool == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Nothing is awaited, so Task.FromResult hands back a completed task; the map runs
            // through the static mapper declared below.
            return Task.FromResult(Mapper.Map<Pool>(existingPool));
        }

        /// <summary>
        /// A static initializer builds this mapper once for the type, before Handle can first run,
        /// so its place below Handle in the source does not matter.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(expression =>
        {
            expression.AddProfile<AdministrationPriraTorServerProfile>();

        }).CreateMapper();
    }

    internal class AdministrationPriraTorServerProfile : Profile
    {
        public AdministrationPriraTorServerProfile()
        {
            // MemberList.None turns off member validation, so Pool members with no match in the
            // source stay at their defaults. The stored pool keeps Enabled; the model shows Disabled.
            CreateMap<PriraTorServerPool, Pool>(MemberList.None)
                .ForMember(pool => pool.Disabled, c => c.MapFrom(pool => !pool.Enabled));
            // Convention mapping by matching member names turns an update payload into the stored
            // pool type.
            CreateMap<UpdatePoolPayload, PriraTorServerPool>();
            // Id is ignored, so the integration instance keeps its default Id instead of taking
            // one from the API model.
            CreateMap<Instance, global::PriraTor.WebApps.Integrations.PriraTor.Instance>()
                .ForMember(i => i.Id, c => c.Ignore());
        }
    }
}
