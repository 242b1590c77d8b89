/*
 * Turns a page id into the URL of the Admin controller action that serves that kind of page.
 * Handle scans every page from the page management service for the first one with a matching id
 * and fails with an HTTP 404 when none matches. It then matches on the page's runtime type to pick
 * the action name. A page of an unlisted type raises ArgumentOutOfRangeException.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Pages.Upload;
using MediatR;

namespace WelroMex.MVC.Pages.Requests
{
    // Handler
    public class GetAppPageRedirectionRequestHandler : IRequestHandler<GetAppPageRedirectionRequest, string>
    {
        //Services
        private readonly IPageManagementService _pageManagement;
        /// <summary>
        /// Builds the action URLs, and each generated route carries the page id as its id route
        /// value.
        /// </summary>
        private readonly UrlHelper _url;

        //Public ctor

        public GetAppPageRedirectionRequestHandler(
            IPageManagementService  pageManagement, 
            UrlHelper                        url)
        {
            _pageManagement = pageManagement;
            _url = url;
        }

        //Handler implementation
        public async Task<string> Handle(
            GetAppPageRedirectionRequest request, 
            CancellationToken cancellationToken)
        {
            // Loads the whole page list and compares ids, so duplicate ids resolve to the first
            // page returned.
            var page = _pageManagement.GetPages().FirstOrDefault(p => p.Id == request.Id);

            if (page == null)
            {
                throw new HttpException(404, "Page not found");
            }

            // Cases are tried from top to bottom, so a page implementing more than one of these
            // interfaces gets the earliest action. For example, a page that is both an IFormsPage
            // and an IIndexingPage maps to DFAPage.
            switch (page)
            {
                case IBarcodeCoversheetPage _:
                    return _url.Action("BCGPage", "Admin", new { id = page.Id });
                case ICustomBarcodePage _:
                    return _url.Action("CBGPage", "Admin", new { id = page.Id });
                case IFormsPage _:
                    return _url.Action("DFAPage", "Admin", new { id = page.Id });
                case IIndexingPage _:
                    return _url.Action("RIAPage", "Admin", new { id = page.Id });
                case IMonitoringPage _:
                    return _url.Action("MTFPage", "Admin", new { id = page.Id });
                case IQuickLinkPage _:
                    return _url.Action("QLAPage", "Admin", new { id = page.Id });
                case IUploadPage _:
                    return _url.Action("FUAPage", "Admin", new { id = page.Id });
                // WSAPage values reach this point wrapped in an UnknownPage, and any other wrapped
                // page falls through to default.
                case UnknownPage unknown when unknown.Page is WSAPage:
                    return _url.Action("WSAPage", "Admin", new { id = page.Id });
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(page));
            }
        }
    }
}
