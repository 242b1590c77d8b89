/*
 * Submits a WSA page by turning its scan session into a PDF. It fetches the session named in the
 * request, finishes scanning, and writes the PDF into a per-user folder under the target page's
 * pending directory. It then disposes the session and replies with a link to the generated file.
 * The steps are queued in the constructor and run in order after the WSAPageAction base step. They
 * pass state to one another through _session, _targetPage and _outputName, each set by one step
 * and read by a later one. RenderPdf can stop the chain with a 500 when the target page cannot be
 * found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Internal;

using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;

using PriraTor.WebApps.Util.Encoding;
using WelroMex.Pages;
using WelroMex.Session;
using
    PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner
    ;

using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using Serilog;

namespace WelroMex.WebAPI.Controllers.pages
{
    public class PostSubmitPageAction : WSAPageAction
    {
        public delegate PostSubmitPageAction Factory(string pageId, PostSubmitWSAPageRequestModel model);

        private readonly IScannerService _scannerService;
        private readonly IPageService _pageService;
        /// <summary>
        /// Set by GetSession, then read by CloseSession, RenderPdf and DisposeSession.
        /// </summary>
        private ScanSession _session;
        private readonly PageHelper _pageHelper;
        private readonly EncodingHelper _encodingHelper;
        /// <summary>
        /// RenderPdf sets _outputName and _targetPage, and Marshal reads them, so Marshal must run
        /// after RenderPdf.
        /// </summary>
        private string _outputName;
        private IAppPage _targetPage;

        public PostSubmitPageAction(string pageId, PostSubmitWSAPageRequestModel model,
            IScannerService scannerService, IPageService pageService, IAuthenticationService identityService,
            PageHelper pageHelper, EncodingHelper encodingHelper, ISessionService sessionService, IPermissionsService authz) : base(pageId, pageService, identityService, sessionService, authz)
        {
            _scannerService = scannerService;
            _pageService = pageService;
            _pageHelper = pageHelper;
            _encodingHelper = encodingHelper;

            // The order matters. The session must be fetched first. Scanning is finished before
            // the PDF is rendered, and the session is disposed only after rendering, because
            // GeneratePdfFromSession reads it.
            AddAction(ct => GetSession(model.SessionId, ct));
            AddAction(CloseSession);
            AddAction(RenderPdf);
            AddAction(DisposeSession);

            AddAction(Marshal);
        }

        private Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            var response = new PostSubmitWSAPageResponseModel();

            // The URL helper comes from the current request, so the generated link is rooted at
            // the host the client called.
            var linkFactory = Request.GetUrlHelper();

            // The link goes through the route named "Default". Its route values are the target
            // page's type name, the action "Detail", the page's UrlName, the encoded user email
            // and the PDF file name.
            var controller = "Default";
            // Enum.GetName returns null for a value with no name, and the empty string stands in
            // for it.
            var type = Enum.GetName(typeof(PageType), _targetPage.PageType) ?? "";
            var action = "Detail";
            var pageName = _targetPage.UrlName;
            // The email claim value is passed through EncodingHelper.ToBase64 before it becomes a
            // route value.
            var userEmail = _encodingHelper.ToBase64((User as ClaimsPrincipal)?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value);
            var filename = _outputName;

            response.GeneratedFileUrl =
                linkFactory.Link(controller, new { type, action, pageName, userEmail, filename });
            return Task.FromResult(Ok(response));
        }

        private async Task<HttpResponseMessage> DisposeSession(CancellationToken ct)
        {
            await _scannerService.DisposeSession(_session, ct);
            return null;
        }

        private async Task<HttpResponseMessage> RenderPdf(CancellationToken ct)
        {
            // Page.TargetPageId names a different page from the WSA page, and the PDF is stored
            // under that page's directory. If the target page cannot be loaded, the result is a
            // 500.
            if (!_pageService.TryGetPage(Page.TargetPageId, out _targetPage))
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            // Prepare writing to the user directory
            var targetDirectory = _pageHelper.GetDefaultTargetForPage(_targetPage).FullName;
            // The user folder is named after the email claim. Without one, the identity's user id
            // is used.
            var userId = (User.Identity as ClaimsIdentity)?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value ??
                                     User.Identity.GetUserId();

            var userDirectoryPath = Path.Combine(targetDirectory, userId);
            var userDirectory = new DirectoryInfo(userDirectoryPath);
            // The folder is created on the user's first submit, so later submits write into the
            // existing folder.
            if (!userDirectory.Exists)
                userDirectory.Create();

            var mem1 = Process.GetCurrentProcess().PrivateMemorySize64;

            // Write the pdf
            var localFilename = _session.Id;
            // The file is named after the session id. Path.ChangeExtension replaces anything after
            // the last dot, so session "abc" gives abc.pdf and session "a.b" gives a.pdf.
            var destinationWithoutExtension = Path.Combine(userDirectory.FullName, localFilename);
            var destination = Path.ChangeExtension(destinationWithoutExtension, "pdf");
            // Only the bare file name is kept, for example abc.pdf, and Marshal puts it into the
            // link.
            _outputName = Path.GetFileName(destination);

            // The using block closes the file before the step returns, so the PDF is fully written
            // when later steps run.
            using (var stream = new FileStream(destination, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                await _scannerService.GeneratePdfFromSession(_session, ct, stream);
            }
            var mem2 = Process.GetCurrentProcess().PrivateMemorySize64;

            return null;
        }

        private async Task<HttpResponseMessage> CloseSession(CancellationToken ct)
        {
            await _scannerService.FinishScanning(_session, ct);
            return null;
        }

        private async Task<HttpResponseMessage> GetSession(string sessionId, CancellationToken ct)
        {
            // Stores the session so the later steps in the queue can reach it.
            _session = await _scannerService.GetSession(sessionId, ct);
            return null;
        }
    }
}
