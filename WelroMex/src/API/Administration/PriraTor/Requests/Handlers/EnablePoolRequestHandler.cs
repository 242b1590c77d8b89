/*
 * Turns on a server pool found by Id in the cached settings. An unknown Id ends the request with
 * HTTP 404. A pool that is already enabled returns at once without saving, so settings are written
 * only when the flag changes.
 */
using WelroMex.Administration;
using MediatR;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class EnablePoolRequestHandler : IRequestHandler<EnablePoolRequest>
    {
        private readonly SettingsManager _settingManager;

        public EnablePoolRequestHandler(SettingsManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task<Unit> Handle(EnablePoolRequest request, CancellationToken cancellationToken)
        {
            var pool = _settingManager.Cached.PriraTorServerPool.Find(serverPool => serverPool.Id == request.Id);

            if (pool == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            if (pool.Enabled)
            {
                return Unit.Value;
            }

            // Changes the cached object in place, and Save then persists the cache.
            pool.Enabled = true;

            await _settingManager.Save();

            return Unit.Value;
        }
    }
}
