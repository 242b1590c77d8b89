/*
 * Runs a scanning workflow on top of pluggable scan drivers: a session is started for a scanner
 * instance, scans are started and stopped, scanned pages are saved as files in a per-session temp
 * directory, and the pages are then rendered to PDF or the session is disposed. Each operation
 * resolves the instance by id, then its driver by the instance's TypeId, and hands the work to
 * that driver along with the session's DriverSession. Pages enter a session through the driver's
 * new-page callback or through CollectResults. StartScanSession must come first, since it sets the
 * DriverSession and TempDirectory that the other operations use.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Pdf;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Business.Repositories.Scanner;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.New_Core.Types.Internal;
using WelroMex.Pages;

namespace WelroMex.New_Business.Services
{
    public class ScannerService : IScannerService
    {
        private readonly IPageService _pageService;
        private readonly IEnumerable<ScanDriver> _drivers;
        private readonly ScanSessionRepository _scanSessionRepository;
        private readonly ScannerDriverRepository _scannerDriverRepository;
        private readonly ScannerInstanceRepository _scannerInstanceRepository;

        public ScannerService(IPageService pageService, IEnumerable<ScanDriver> drivers, ScannerDriverRepository scannerDriverRepository,
            ScannerInstanceRepository scannerInstanceRepository, ScanSessionRepository scanSessionRepository)
        {
            _pageService = pageService;
            _drivers = drivers;
            _scannerDriverRepository = scannerDriverRepository;
            _scannerInstanceRepository = scannerInstanceRepository;
            _scanSessionRepository = scanSessionRepository;
        }
        
        
        //Perform lookup on scanner instance id
        public Task<ScannerInstance> GetScannerInstance(string instanceId, CancellationToken ct)
            => Task.FromResult(_scannerInstanceRepository.GetInstance(instanceId));

        
        
        //Start session for this instance
        public async Task<ScanSession> StartScanSession(ScannerInstance instance, IIdentity user, CancellationToken ct, IDictionary<string, string> settings, bool force = false)
        {
            // Declared ahead of the try because both the first attempt and the forced retry assign
            // them, and the callbacks below capture scanSession.
            ScanSession scanSession;
            IDriverSession driverSession;
            
            //Lookup driver
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);
            // An instance whose TypeId matches no driver fails here, before any session object or
            // directory exists.
            if (driver is null) throw new ScannerDriverNotFoundException();
            
            scanSession = new ScanSession(ScanUser.From(user), instance);
            // The callbacks write into scanSession as the driver reports errors, new pages and
            // status changes; each new page is stored to a file through CreatePage and appended to
            // session.Pages.
            try
            {
                //Start live session
                driverSession = 
                    await driver.CreateLiveSession(instance, settings)
                        .OnError(s =>
                        {
                            scanSession.Error = s;
                            return Task.Run((() => { }));
                        })
                        .OnNewPage(async (page) =>
                        {
                            scanSession.Pages.Add(await CreatePage(page, scanSession));
                        })
                        .OnStatusChanged(status =>
                        {
                            scanSession.Status = status;
                            return Task.Run((() => { }));
                        })
                        .Submit();
            }
            catch (ScannerInUseException) when (force)
            {
                // Reached only when force is true: the instance's connected sessions are closed,
                // then the live session is requested once more with the same callbacks; without
                // force, or if the retry throws, the exception reaches the caller.
                await DisconnectExistingSession(instance, ct, driver);
                
                driverSession = 
                    await driver.CreateLiveSession(instance, settings)
                        .OnError(s =>
                        {
                            scanSession.Error = s;
                            return Task.Run((() => { }));
                        })
                        .OnNewPage(async (page) =>
                        {
                            scanSession.Pages.Add(await CreatePage(page, scanSession));
                        })
                        .OnStatusChanged(status =>
                        {
                            scanSession.Status = status;
                            return Task.Run((() => { }));
                        })
                        .Submit();
            }
            
            //Add live driver session
            scanSession.DriverSession = driverSession;

            //Cache session
            if (!_scanSessionRepository.TryAdd(scanSession))
                throw new ScanSessionCreationException("Could not add session to cache.");

            // Creates the session's temp directory, which CreatePage, GeneratePdfFromSession and
            // DisposeSession later rely on.
            InitialiseSession(scanSession);
            
            return scanSession;

        }


        /// <summary>
        /// Closes every cached session of this instance whose driver session is still connected,
        /// using the given driver; a null result from Find, or any failure while closing one
        /// session, is reported as ScannerInUseException, which StartScanSession does not catch a
        /// second time, so the forced start fails.
        /// </summary>
        private async Task DisconnectExistingSession(ScannerInstance instance, CancellationToken ct, ScanDriver driver)
        {
            IEnumerable<ScanSession> existingSessions = _scanSessionRepository
                .Find(s => s.InstanceId == instance.Id && s.DriverSession.Connected);
            
            if (existingSessions is null) throw new ScannerInUseException();

            foreach (ScanSession session in existingSessions)
            {
                try
                {
                    await driver.CloseSession(session.DriverSession, instance, ct);
                }
                catch
                {
                    //Failed to close this session.
                    throw new ScannerInUseException();    
                }
            }
        }
        
        /// <summary>
        /// Gives each session its own directory under the instance's TempPath, named by the session
        /// Id, so Id abc yields TempPath combined with abc; an existing directory or an IOException
        /// during creation becomes ScanSessionCreationException, and CreatedUTC is set only once
        /// the directory exists.
        /// </summary>
        private void InitialiseSession(ScanSession session)
        {
            string baseTempDirectory = _scannerInstanceRepository.GetInstance(session.InstanceId).TempPath.FullName;
            DirectoryInfo newTempDirectory = new DirectoryInfo(Path.Combine(baseTempDirectory, session.Id));

            if(newTempDirectory.Exists)
                throw new ScanSessionCreationException("Temporary directory already exists.");
                
            try
            {
                newTempDirectory.Create();
                session.TempDirectory = newTempDirectory;
            }
            catch (IOException)
            {
                throw new ScanSessionCreationException("Failed to create temporary directory.");
            }

            //Update created value
            session.CreatedUTC = DateTime.UtcNow;
        }

        
        
        //Lookup session id to get scanSession object
        public async Task<ScanSession> GetSession(string sessionId, CancellationToken ct) 
            => _scanSessionRepository.Get(sessionId); 
        
        
        
        //Get status from driver
        public async Task<ScannerStatus> GetSessionStatus(ScanSession session, CancellationToken ct)
        {
            // Status is queried from the driver on every call rather than read from
            // session.Status, which only the status callback updates.
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);
            
            return await driver.GetStatus(session.DriverSession, instance, ct);
        }

        
        
        
        //Delete scanned page from cache and temp directory
        public async Task DeleteScannedPage(string pageId, ScanSession session, CancellationToken ct)
        {
            await _scanSessionRepository.DeletePage(session.Id, pageId, ct); 
        }

        
        
        //Get available settings from driver of this instance
        public async Task<ScannerInstanceSettingsTemplate> GetAvailableSettings(ScannerInstance instance)
        {
            // For an unknown TypeId GetDriver yields null, and the call below then throws
            // NullReferenceException.
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);
            return driver.GetAvailableOptions();
        }
        
        
        //close the session
        public async Task FinishScanning(ScanSession session, CancellationToken ct)
        {
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);
            
            // Closes only the driver session; the cached session and its page files stay until
            // DisposeSession.
            await driver.CloseSession(session.DriverSession, instance, ct);
        }

        
        
        //generate a pdf and save to output stream
        public Task GeneratePdfFromSession(ScanSession session, CancellationToken ct, Stream outStream)
        {
	        // Builds one PDF page per scanned page in session.Pages order, reading each image file
	        // that CreatePage wrote.
	        Document doc = new Document();
	        
	        foreach (var page in session.Pages)
	        {
		        Aspose.Pdf.Page pdfPage = doc.Pages.Add();

                using (var img = global::System.Drawing.Image.FromFile(page.Location.FullName))
                {
                    // Page size in points is pixels divided by DPI times 72, computed in floating
                    // point because the resolution is a float; a 2480-pixel-wide image at 300 DPI
                    // gives 2480 / 300 * 72 = 595.2 points, so each page matches the scan's
                    // physical size.
                    pdfPage.PageInfo.Width = img.Width/img.HorizontalResolution * 72;
                    pdfPage.PageInfo.Height = img.Height/img.VerticalResolution * 72;
                    // The image is placed from the origin and fills the whole page.
                    var rect = new Rectangle(0, 0, pdfPage.PageInfo.Width, pdfPage.PageInfo.Height);
                    pdfPage.AddImage(page.Location.FullName, rect);
                }
	        }

	        // The document is written synchronously, ct is not consulted, and the returned task is
	        // already complete.
	        doc.Save(outStream);

	        return Task.FromResult(true);
        }

        public Task DisposeSession(ScanSession session, CancellationToken ct)
        {
            // Deletes all scanned page files for the session recursively, and releases the session.
            session.TempDirectory.Delete(true);
            // The cache entry is removed after the directory delete, so if Delete throws, the
            // session stays cached.
            _scanSessionRepository.Remove(session.Id);

            return Task.FromResult(true);
        }

        
        
        //If there are pending results, collect them before starting scan
        public async Task StartScan(ScanSession session, CancellationToken ct)
        {
            // Pages left in the scanner buffer by the previous scan are pulled in first; if a
            // collection is already running, this call throws instead of starting a second one.
            if (session.PendingResults && !session.CollectingResults)
            {
                await CollectResults(session, ct);
            }
            else if (session.CollectingResults)
            {
                throw new Exception("Pending previous result collection.");
            }
            
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);

            await driver.StartScanning(session.DriverSession, instance, ct);
            // PendingResults marks that the buffer may now hold pages, so the next StartScan
            // collects them first; both flags are set only after StartScanning returns without
            // throwing.
            session.Status = ScanSessionStatus.Scanning;
            session.PendingResults = true;
        }
        
        private async Task CollectResults(ScanSession session, CancellationToken ct)
        {
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);

            // CollectingResults stays set for the whole collection and is cleared in finally even
            // on failure, while PendingResults is cleared only after every page has been fetched,
            // so a failed collection is retried on the next StartScan.
            session.CollectingResults = true;
            
            // Pages are requested by their 1-based number as a string: Stored = 3 asks for "1",
            // "2" and "3", and Stored = 0 gives an empty range, so nothing is fetched.
            try
            {
                //Retrieve status, how many pages are stored in buffer?
                ScannerStatus status = await driver.GetStatus(session.DriverSession, instance, ct);

                //We call GetScannedPage "Stored" times.

                foreach(int pageNumber in Enumerable.Range(1, status.Stored))
                {
                    //We need to convert raw scanned pages to persistent pages
                    RawScannedPage page =
                        await driver.GetScannedPage(pageNumber.ToString(), session.DriverSession, instance, ct);
                    ScannedPage scannedPage = await CreatePage(page, session);
                    // Collected pages are added through the repository's AddPage, whereas pages
                    // from the live OnNewPage callback go straight into session.Pages.
                    _scanSessionRepository.AddPage(session.Id, scannedPage);
                }

                session.PendingResults = false;
            }
            finally
            {
                session.CollectingResults = false;
            }
        }

        
        //Create a PersistentPage from a RawScannedPage (driver model of page)
        private async Task<ScannedPage> CreatePage(RawScannedPage rawPage, ScanSession session)
        {
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            
            // Each page gets a fresh GUID as its Id, which also names its file in the session's
            // temp directory with the ewascan extension, so pages in a session get distinct files.
            ScannedPage page = new ScannedPage { Id = Guid.NewGuid().ToString() };

            string filepath = Path.Combine(session.TempDirectory.FullName, page.Id);
            filepath = Path.ChangeExtension(filepath, "ewascan");
            
            using (FileStream fs = File.Create(filepath))
            {
                // Rewinds the raw data so the whole stream is copied even if it was read before;
                // this requires a seekable stream.
                rawPage.Data.Seek(0, SeekOrigin.Begin);
                await rawPage.Data.CopyToAsync(fs);
            }

            page.Location = new FileInfo(filepath);
            // Paper source and bit depth are stored as strings under fixed keys.
            page.Metadata = new PageMetadata
            {
                {"paper-source", rawPage.PaperSource},
                {"bit-depth", rawPage.BitDepth.ToString()}
            };
            
            return page;
        }
        
        
        
        //We cancel the scan.
        //We can handle collecting results and updating status on the next "Start/GetStatus"
        public async Task StopScan(ScanSession session, CancellationToken ct)
        {
            ScannerInstance instance = _scannerInstanceRepository.GetInstance(session.InstanceId);
            ScanDriver driver = _scannerDriverRepository.GetDriver(instance.TypeId);
            
            // Only the driver is stopped; Status and PendingResults are left unchanged, so
            // buffered pages are collected on the next StartScan.
            await driver.StopScanning(session.DriverSession, instance, ct);
        }
        
        

        
        
        //Get scanned page
        public Task<ScannedPage> GetScannedPage(string pageId, ScanSession session, CancellationToken ct)
            => Task.FromResult(session.Pages.FirstOrDefault(p => p.Id == pageId));

        
        
        
        //Return drivers
        public IEnumerable<ScanDriver> GetAvailabeDrivers() => _scannerDriverRepository.GetDrivers();
    }

    public class ScanSessionCreationException : Exception
    {
        private const string MessageText = "Failed to create session";

        /// <summary>
        /// Prefixes every reason, so the reason "Temporary directory already exists." gives the
        /// message "Failed to create session; Temporary directory already exists."
        /// </summary>
        public ScanSessionCreationException(string reason) : base($"Failed to create session; {reason}")
        {
            
        }
        
        public ScanSessionCreationException(string reason, Exception ex) 
            : base($"Failed to create session; {reason}", ex)
        {
            
        }
    }
    
    /// <summary>
    /// A plain string-to-string map, which lets CreatePage fill it with collection-initializer
    /// syntax.
    /// </summary>
    public class PageMetadata : Dictionary<string, string>{}


    public class ScanSessionState
    {
        
    }
    
}
