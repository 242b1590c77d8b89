/*
 * Turns off a pool's Enabled flag in SettingsManager's cached settings and saves. Unknown ids give
 * a 404, and a pool that is already disabled returns without a save, so repeated calls write
 * nothing further.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    /// <summary>
    /// Handles the request to disable a pool
    /// </summary>
    public class DisablePoolRequestHandler : IRequestHandler<DisablePoolRequest>
    {
        private readonly SettingsManager _settingManager;
           
        public DisablePoolRequestHandler(SettingsManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task<Unit> Handle(DisablePoolRequest request, CancellationToken cancellationToken)
        {
            // The search runs over the in-memory cached settings, so the flag change below mutates
            // the cached pool object directly.
            var existing = _settingManager.Cached.PriraTorServerPool.Find(serverPool => serverPool.Id == request.Id);
            if (existing == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            //Already disabled
            if (!existing.Enabled)
            {
                // Returning here skips Save, so disabling twice writes settings only once.
                return Unit.Value;
            }

            //Set disabled flag.
            existing.Enabled = false;

            //Save
            await _settingManager.Save();

            // Unit signals completion; the controller answers with an empty 200.
            return Unit.Value;
        }
    }
}
