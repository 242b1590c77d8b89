/*
 * Defines the contract a scanner driver implements and the data it returns. A driver opens a
 * session from a scanner instance and string settings, and the session and instance are then
 * passed together into the start, stop, status, page-fetch and close calls. Status and page
 * properties have internal setters, so only this assembly fills them. String settings are turned
 * into typed values for an update payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Core.Interfaces.Services;
using Newtonsoft.Json;

namespace WelroMex.New_Core.Types.Internal
{     
    /// <summary>
    /// Every session-based operation takes the session returned by InitiateSession along with the
    /// same scanner instance, while CreateLiveSession builds its session synchronously and takes no
    /// token.
    /// </summary>
    public abstract class ScanDriver
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }

        public abstract Task<IDriverSession> InitiateSession(ScannerInstance scanner,IDictionary<string,string> settings, CancellationToken ct);
        public abstract  ILiveDriverSession CreateLiveSession(ScannerInstance instance, IDictionary<string, string> settings);
        public abstract Task StartScanning(IDriverSession session, ScannerInstance instance, CancellationToken ct);
        public abstract Task StopScanning(IDriverSession session, ScannerInstance instance, CancellationToken ct);
        public abstract Task<ScannerStatus> GetStatus(IDriverSession session, ScannerInstance instance, CancellationToken ct);
        /// <summary>
        /// The id selects which page to fetch; the returned page owns a stream, so the caller
        /// disposes it.
        /// </summary>
        public abstract Task<RawScannedPage> GetScannedPage(string id, IDriverSession session, ScannerInstance instance, CancellationToken ct);
        public abstract ScannerInstanceSettingsTemplate GetAvailableOptions();
        public abstract Task CloseSession(IDriverSession session, ScannerInstance instance, CancellationToken ct);
    }
    
    public class ScannerStatus
    {
        public int Stored { get; internal set; }

        public string State { get; internal set; }
        public string Error { get; internal set; }
        public bool PaperDetected { get;internal set; }
    }

    /// <summary>
    /// Page metadata plus an in-memory buffer that the driver writes the page bytes into.
    /// </summary>
    public class RawScannedPage : IDisposable
    {
        public string Id { get; internal set; }

        public string PaperSource { get; internal set; }
        /// <summary>
        /// A stream of the scanned page. Stream will be disposed when the page is disposed.
        /// </summary>
        public Stream Data => _internalStream ?? (_internalStream = new MemoryStream());

        public long Size { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int XRes { get; internal set; }
        public int YRes { get; internal set; }
        public int BitDepth { get; internal set; }
        public string Type { get; internal set; }

        /// <summary>
        /// Backing buffer, created on first access to Data and disposed along with the page.
        /// </summary>
        private MemoryStream _internalStream;

        /// <summary>
        /// This goes through Data, so disposing a page whose buffer was never touched first creates
        /// an empty stream.
        /// </summary>
        public void Dispose()
        {
            Data.Dispose();
        }
    }
    
    internal class UpdateSettingsModel
    {
        /// <summary>
        /// Each value is tried as an int, then as a bool mapped to 1 or 0, and otherwise kept as
        /// the raw string: "42" gives 42, "True" gives 1, "auto" stays "auto". A null value throws
        /// at ToLowerInvariant.
        /// </summary>
        public UpdateSettingsModel(IDictionary<string, string> settings)
        {
            Configuration = settings.ToDictionary(kvp => kvp.Key, kvp =>
            {
                if (int.TryParse(kvp.Value.ToLowerInvariant(), out var i))
                {
                    return (object)i;
                }

                if (bool.TryParse(kvp.Value.ToLowerInvariant(), out var b))
                {
                    return (object)(b ? 1 : 0);
                }

                return kvp.Value;
            }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        }
        public IDictionary<string, object> Configuration { get;  }
    }
    
    
    public class ScannerDriverException : Exception
    {
    }
}
