/*
 * Deletes a pool from the settings cached by SettingsManager and persists the change with Save; an
 * unknown id gives a 404 and nothing is saved.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    public class DeletePoolRequestHandler : IRequestHandler<DeletePoolRequest>
    {
        private readonly SettingsManager _settingsManager;

        public DeletePoolRequestHandler(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public async Task<Unit> Handle(DeletePoolRequest request, CancellationToken cancellationToken)
        {
            // List Find returns the first pool with a matching id, or null when none matches,
            // which becomes the 404 below.
            var pool = _settingsManager.Cached.PriraTorServerPool.Find(serverPool => serverPool.Id == request.Id);
            if (pool == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Remove reports false when the item is not in the list; that case is raised as an
            // error before anything is saved.
            if (!_settingsManager.Cached.PriraTorServerPool.Remove(pool))
            {
                throw new InvalidOperationException("Unable to remove pool");
            }

            // Save runs only after the cached list has changed; until it completes the removal
            // exists only in memory.
            await _settingsManager.Save();
            
            return Unit.Value;
        }
    }
}
