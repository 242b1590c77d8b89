/*
 * Opens a scan session on a scanner instance and returns it. After the base class loads the
 * instance, InitialiseConnection asks the scanner service to start a session. It passes the
 * instance's settings copied into a dictionary and the request's force flag, then keeps the result
 * in _session. Marshal shapes that session and the instance into the response. Known failures
 * become error responses instead: the shared mapping is tried first, then Conflict for a scanner
 * in use and RequestTimeout for one in standby.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.New_Core.Types.Internal;
using WelroMex.Session;
using WelroMex.WebAPI.Models.Scanner;
using WelroMex.WebAPI.Models.Scanner.Error;
using WelroMex.WebAPI.Models.Scanner.Response;

namespace WelroMex.WebAPI.Actions.Scanner
{
    public sealed class PostCreateScannerConnectionAction : ScannerInstanceAction
    {
        private readonly PostCreateScannerConnectionRequestModel _model;
        private readonly IScannerService _scannerService;
        /// <summary>
        /// Set by InitialiseConnection and read by Marshal, so the two steps are registered in that
        /// order.
        /// </summary>
        private ScanSession _session;

        public PostCreateScannerConnectionAction(
            string scannerId,
            PostCreateScannerConnectionRequestModel model,
            IScannerService scannerService,
            ISessionService sessionService) : base(scannerId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            // The lambda reads model.ForceConnection when the step runs, not when the action is
            // constructed.
            AddAction(ct => InitialiseConnection(ct, model.ForceConnection));
            AddAction(Marshal);
        }

        private async Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            var response = new PostCreateScannerConnectionResponseModel
            {
                Session = new ScannerSessionModel
                {
                    Id = _session.Id,
                    CreatedUTC = _session.CreatedUTC,
                    Instance = new ScannerInstanceModel
                    {
                        Id = Instance.Id,
                        Type = Instance.TypeId
                    },
                    Status = Enum.GetName(typeof(ScanSessionStatus), _session.Status),
                    Pages = _session.Pages.Select(p => new ScannedPageModel
                    {
                        Id = p.Id,
                        Size = p.Size
                    })
                }
            };

            return Ok(response);
        }

        private async Task<HttpResponseMessage> InitialiseConnection(CancellationToken ct, bool force = false)
        {
            try
            {
                // Settings are copied into a new dictionary keyed by setting key. Duplicate keys
                // would make ToDictionary throw, and that exception passes through the catch
                // clauses below like any other.
                var session = await _scannerService.StartScanSession(Instance, User.Identity, ct,
                    Instance.Settings.ToDictionary(s => s.Key, s => s.Value), force);

                _session = session;
            }
            catch (Exception e) when (HandleCommon(e) is var common && common != null)
            {
                return common;
            }
            catch (ScannerInUseException)
            {
                // With force set, the conflict reply records that an override was tried and
                // refused. Without force, a default ScannerInUseErrorModel is sent.
                if(force)
                    return ErrorResponse(HttpStatusCode.Conflict, new ScannerInUseErrorModel
                    {
                        Message = $"Scanner is in use, and cannot be overridden. Please contact EWA administrator for assistance.",
                        TriedOverride = true
                    });
                
                return ErrorResponse(HttpStatusCode.Conflict, new ScannerInUseErrorModel());
            }
            catch (ScannerInStandbyException)
            {
                // A scanner in standby answers 408 with Waking set to true.
                return ErrorResponse(HttpStatusCode.RequestTimeout, new ScannerInStandbyErrorModel
                {
                    Waking = true
                });
            }
            // On success nothing is returned here; Marshal builds the reply from _session.
            return null;
        }

        [DelegateFactory]
        public delegate PostCreateScannerConnectionAction Factory(string scannerId, PostCreateScannerConnectionRequestModel model);
    }

    /// <summary>
    /// Request body. ForceConnection stays false when the client leaves it out.
    /// </summary>
    [DataContract]
    public class PostCreateScannerConnectionRequestModel
    {
        [DataMember]
        public bool ForceConnection { get; set; }
    }

    public class PostCreateScannerConnectionResponseModel
    {
        public ScannerSessionModel Session { get; internal set; }
    }

    /// <summary>
    /// Id and type id of the scanner instance, echoed back inside the session response.
    /// </summary>
    public class ScannerInstanceModel
    {
        public string Id { get; internal set; }
        public string Type { get; internal set; }
    }
}
