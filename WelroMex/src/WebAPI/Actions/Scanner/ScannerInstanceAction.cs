/*
 * Base for actions on one scanner instance. Its first step loads the instance by id into the
 * protected Instance field and answers Not Found when none exists. It also extends the shared
 * exception mapping with scanner-specific cases.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.New_Core.Types.Internal;
using WelroMex.WebAPI.Core;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions.Scanner
{
    public abstract class ScannerInstanceAction : ActionBase
    {
        private readonly IScannerService _scannerService;
        protected ScannerInstance Instance;

        protected ScannerInstanceAction(string instanceId, IScannerService scannerService, ISessionService sessionService) : base(sessionService)
        {
            _scannerService = scannerService;

            // This is added in the base constructor, so the lookup is registered before any step a
            // subclass adds.
            AddAction(ct => GetInstance(instanceId, ct));
        }

        private async Task<HttpResponseMessage> GetInstance(string instanceId, CancellationToken ct)
        {
            Instance = await _scannerService.GetScannerInstance(instanceId, ct);

            return Instance == null ? NotFound() : null;
        }

        /// <summary>
        /// ScannerNotFoundException maps to 404 and ScannerTimeoutException to a bare 408, and
        /// anything else is left to the base mapping. PostCreateScannerConnectionAction calls this
        /// from its exception filter.
        /// </summary>
        protected override HttpResponseMessage HandleCommon(Exception e)
        {
            if (e is ScannerNotFoundException)
                return NotFound();

            if (e is ScannerTimeoutException)
                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);

            return base.HandleCommon(e);
        }
    }
}
