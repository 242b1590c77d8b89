/*
 * Updates one cached pool entry through MediatR: it finds the entry by Id, copies the request
 * payload onto it, saves settings, then returns a mapped copy. A missing Id yields an HTTP 404.
 */
using AutoMapper;
using WelroMex.Administration;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.PriraTorServer.Models;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class UpdatePoolRequestHandler : IRequestHandler<UpdatePoolRequest, Models.Pool>
    {
        /// <summary>
        /// Built once from a single profile and shared by every handler instance.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(expression =>
        {
            expression.AddProfile<AdministrationPriraTorServerProfile>();
        }).CreateMapper();

        private readonly SettingsManager _manager;

        public UpdatePoolRequestHandler(SettingsManager manager)
        {
            _manager = manager;
        }

        public async Task<Models.Pool> Handle(UpdatePoolRequest request, CancellationToken cancellationToken)
        {
            // If Ids repeat, the first match is the one updated.
            var server = _manager.Cached.PriraTorServerPool.FirstOrDefault(p => p.Id == request.Id);
            if (server == null)
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            }

            // Maps onto the cached object itself, so the cache changes before saving.
            Mapper.Map(request.Payload, server);

            await _manager.Save();

            // Mapped after saving, so the result reflects the payload.
            return Mapper.Map<Models.Pool>(server);
        }
    }
}
