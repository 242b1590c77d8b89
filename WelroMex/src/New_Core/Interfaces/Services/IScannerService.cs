/*
 * Drives web scanning. A ScannerInstance fetched by id starts a ScanSession for a user, with a
 * settings dictionary and a force flag. Later calls take that session to start or stop scanning,
 * read or delete pages by id, poll status, finish, write a PDF and dispose the session. Listing
 * drivers and reading settings templates are independent of any session. Every call is
 * asynchronous and takes a CancellationToken, except GetAvailabeDrivers, which is synchronous, and
 * GetAvailableSettings, which takes no token.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.New_Core.Interfaces.Services
{
    public interface IScannerService
    {
        Task<ScannerInstance> GetScannerInstance(string instanceId, CancellationToken ct);

        /// <summary>
        /// The token comes before settings and force here, unlike in the other methods, where it
        /// comes last.
        /// </summary>
        Task<ScanSession> StartScanSession(ScannerInstance scanner, IIdentity user, CancellationToken ct,
            IDictionary<string, string> settings, bool force);

        Task<ScanSession> GetSession(string sessionId, CancellationToken ct);
        Task StartScan(ScanSession session, CancellationToken ct);
        Task StopScan(ScanSession session, CancellationToken ct);
        Task<ScannedPage> GetScannedPage(string pageId, ScanSession session, CancellationToken ct);
        IEnumerable<ScanDriver> GetAvailabeDrivers();
        Task<ScannerStatus> GetSessionStatus(ScanSession session, CancellationToken ct);
        Task DeleteScannedPage(string pageId, ScanSession session, CancellationToken ct);
        Task<ScannerInstanceSettingsTemplate> GetAvailableSettings(ScannerInstance instance);
        Task DisposeSession(ScanSession session, CancellationToken ct);
        Task FinishScanning(ScanSession session, CancellationToken ct);
        /// <summary>
        /// The PDF is written into the caller's stream, which follows the token in the parameter
        /// list.
        /// </summary>
        Task GeneratePdfFromSession(ScanSession session, CancellationToken ct, Stream stream);
    }
}
