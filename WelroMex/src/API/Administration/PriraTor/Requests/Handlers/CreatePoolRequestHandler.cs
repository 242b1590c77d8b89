/*
 * Creates a server pool entry in the cached settings and returns it as an API model. Handle gives
 * the entry a fresh Guid, copies the request payload onto it with a shared mapper built from
 * AdministrationPriraTorServerProfile, adds it to the cached pool list, saves the settings, and
 * then maps the stored entry back out.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{

    public class CreatePoolRequestHandler : IRequestHandler<CreatePoolRequest, WelroMex.API.Administration.PriraTorServer.Models.Pool>
    {
        /// <summary>
        /// Built once per type and shared by every handler instance. Its configuration comes only
        /// from the profile.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        private readonly WelroMex.Administration.SettingsManager _settings;

        private static IMapper createMapper()
        {
            return new MapperConfiguration(expression =>
            {
                expression.AddProfile<AdministrationPriraTorServerProfile>();
            }).CreateMapper();
        }

        public CreatePoolRequestHandler(WelroMex.Administration.SettingsManager settings)
        {
            _settings = settings;
        }

        public async Task<WelroMex.API.Administration.PriraTorServer.Models.Pool> Handle(
            CreatePoolRequest request, CancellationToken cancellationToken)
        {
            var newPool = new PriraTorServerPool()
            {
                Id = Guid.NewGuid()
            };

            // Maps onto the existing object, so any field the profile does not set keeps its
            // current value, including the Id assigned above when the profile leaves it unmapped.
            Mapper.Map(request.Payload, newPool);

            _settings.Cached.PriraTorServerPool.Add(newPool);
            await _settings.Save();

            // Finds the entry again in the cached list by its generated Id, rather than mapping
            // newPool directly.
            return Mapper.Map<WelroMex.API.Administration.PriraTorServer.Models.Pool>(_settings.Cached.PriraTorServerPool.FirstOrDefault(p=> p.Id == newPool.Id));
        }
    }
}
