/*
 * Exposes the scanner endpoints under api/scanners. Through them a client opens a session on a
 * scanner, reads the scanner's available settings, queries a session's status, starts, stops and
 * finishes a scan, and fetches or deletes scanned pages. No action does any work itself. Each one
 * asks ScannerActionFactory for an action object built from the route values and body, and
 * RespondingTo(ActionContext) turns that object into the HTTP result. Routes keyed by scannerId
 * act on a device, and routes keyed by sessionId act on a session. Of these routes, only the
 * create route opens a session.
 */
using System.Web.Http;

using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Actions.Scanner;

namespace WelroMex.WebAPI.Controllers
{
    [RoutePrefix("api/scanners")]
    public class ScannerController : ApiController
    {
        /// <summary>
        /// Every endpoint depends on this factory, which is injected through the constructor.
        /// </summary>
        private readonly ScannerActionFactory _scannerFactory;

        public ScannerController(ScannerActionFactory scannerFactory)
        {
            _scannerFactory = scannerFactory;
        }

        /// <summary>
        /// A POST because it opens a session. The scanner comes from the route and the connection
        /// options from the JSON body.
        /// </summary>
        [HttpPost]
        [Route("{scannerId}/sessions/create")]
        public IHttpActionResult GetScannerConnection(string scannerId,
            [FromBody] PostCreateScannerConnectionRequestModel model)
        {
            return _scannerFactory.GetScannerConnectionAction(scannerId, model).RespondingTo(ActionContext);
        }

        /// <summary>
        /// The DELETE here and the GET below share the template sessions/{sessionId}, so the HTTP
        /// method alone picks the action.
        /// </summary>
        [HttpDelete]
        [Route("sessions/{sessionId}")]
        public IHttpActionResult DisposeSession(string sessionId)
        {
            return _scannerFactory.DeleteScannerSession(sessionId).RespondingTo(ActionContext);
        }

        [HttpGet]
        [Route("sessions/{sessionId}")]
        public IHttpActionResult GetSessionStatus(string sessionId)
        {
            return _scannerFactory.GetSessionStatusAction(sessionId).RespondingTo(ActionContext);
        }

        /// <summary>
        /// The route nests pageId under sessionId, so the factory receives both ids to find the
        /// page within its session.
        /// </summary>
        [HttpGet]
        [Route("sessions/{sessionId}/pages/{pageId}/thumbnail")]
        public IHttpActionResult GetPageThumbnail(string sessionId, string pageId)
        {
            return _scannerFactory.GetPageThumbnail(sessionId, pageId).RespondingTo(ActionContext);
        }

        [HttpDelete]
        [Route("sessions/{sessionId}/pages/{pageId}")]
        public IHttpActionResult DeleteScannedPage(string sessionId, string pageId)
        {
            return _scannerFactory.DeleteRemoveScannedPage(sessionId, pageId).RespondingTo(ActionContext);
        }
        
        /// <summary>
        /// Keyed by scannerId rather than sessionId, so the settings can be read before any session
        /// exists.
        /// </summary>
        [HttpGet]
        [Route("{scannerId}/settings")]
        public IHttpActionResult GetAvailableScanSettings(string scannerId)
        {
            return _scannerFactory.GetAvailableSettings(scannerId).RespondingTo(ActionContext);
        }

        /// <summary>
        /// Start, stop and finish are separate POST sub-routes under scanActions. Each one passes
        /// only the session id to its own factory method.
        /// </summary>
        [HttpPost]
        [Route("sessions/{sessionId}/scanActions/start")]
        public IHttpActionResult PostStartScan(string sessionId)
        {
            return _scannerFactory.PostStartScanAction(sessionId).RespondingTo(ActionContext);
        }

        [HttpPost]
        [Route("sessions/{sessionId}/scanActions/stop")]
        public IHttpActionResult PostStopScan(string sessionId)
        {
            return _scannerFactory.PostStopScanAction(sessionId).RespondingTo(ActionContext);
        }

        [HttpPost]
        [Route("sessions/{sessionId}/scanActions/finish")]
        public IHttpActionResult PostFinishScan(string sessionId)
        {
            return _scannerFactory.PostFinishScan(sessionId).RespondingTo(ActionContext);
        }
    }

    public class PatchUpdateScannerSettingsModel
    {
    }
}
