/*
 * Reports the settings a scanner instance offers. One step loads the settings template for the
 * instance found by the base class into a field, and a second step returns that template as the OK
 * body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;
using WelroMex.WebAPI.Actions.Scanner;

namespace WelroMex.WebAPI.Actions
{
    public class GetAvailableSettingsAction : ScannerInstanceAction
    {
        private readonly IScannerService _scannerService;
        /// <summary>
        /// Shared between the two steps: AvailableSettings fills it and Marshal reads it, so
        /// Marshal must run after AvailableSettings.
        /// </summary>
        private ScannerInstanceSettingsTemplate _settings;

        public GetAvailableSettingsAction(string instanceId, IScannerService scannerService, ISessionService sessionService) : base(instanceId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(AvailableSettings);
            AddAction(Marshal);
        }

        private Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            return Task.FromResult(Ok(_settings));
        }

        private async Task<HttpResponseMessage> AvailableSettings(CancellationToken arg)
        {
            // The cancellation token is not passed on here; this service call takes only the
            // instance.
            _settings = await _scannerService.GetAvailableSettings(Instance);

            return null;
        }

        [DelegateFactory]
        public delegate GetAvailableSettingsAction Factory(string instanceId);
    }
}
