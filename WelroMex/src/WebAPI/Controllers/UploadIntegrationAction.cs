/*
 * Adds a step after the base instance lookup that rejects instances whose type is not uploadable.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Session;
using WelroMex.WebAPI.Core;

namespace WelroMex.WebAPI.Controllers
{
    public abstract class UploadIntegrationAction : IntegrationInstanceAction
    {
        protected UploadIntegrationAction(string instanceId, IIntegrationService integrationService, ISessionService sessionService)
            : base(instanceId, integrationService, sessionService)
        {
            AddAction(CheckIfUpload);
        }

        private Task<HttpResponseMessage> CheckIfUpload(CancellationToken arg)
        {
            // Relies on the lookup step having set Instance. A non-uploadable type gets a bare 404
            // without the lookup's message, and an uploadable one returns null, producing no
            // response of its own.
            if (!Instance.Type.Uploadable)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            }

            return null;
        }
    }
}
