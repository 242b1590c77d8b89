/*
 * Base for actions that work on one integration instance. Its constructor registers a first step
 * that loads the instance by id into Instance, which steps added by derived classes then read.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Session;
using WelroMex.WebAPI.Core;

namespace WelroMex.WebAPI.Controllers
{
    public abstract class IntegrationInstanceAction : ActionBase
    {
        private readonly IIntegrationService _integrationService;

        protected IntegrationInstanceAction(string instanceId, IIntegrationService integrationService, ISessionService sessionService)
            : base(sessionService)
        {
            _integrationService = integrationService;

            AddAction(ct => GetIntegrationInstance(instanceId, ct));

        }

        private async Task<HttpResponseMessage> GetIntegrationInstance(string instanceId, CancellationToken ct)
        {
            try
            {
                Instance = await _integrationService.GetInstance(instanceId, ct);
            }
            catch {
                throw;
            }

            // An exception from the lookup call propagates. Only a null result becomes a 404 that
            // names the id, for example "Could not find integration instance with Id abc".
            return Instance == null
                ? NotFound($"Could not find integration instance with Id {instanceId}")
                : null;
        }

        protected IIntegrationInstance Instance { get; private set; }
    }
}
