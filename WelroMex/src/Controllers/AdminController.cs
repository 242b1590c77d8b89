/*
 * Serves the administration area of an ASP.NET MVC site, open only to users in the role named by
 * the Authorize attribute. Most actions just render the view of the same name; the others hand
 * their work to MediatR requests or to IPageService. The two download actions send a request,
 * return its content as a file, and dispose the response only when sending or building the result
 * throws. Page import posts the uploaded stream to the mediator and then redirects, and page
 * groups are read from the page service into view models and written back from JSON posted by the
 * form.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using WelroMex.API.Administration.Logs.Requests;
using WelroMex.Models;
using WelroMex.Models.Administration.Pages;
using WelroMex.MVC.Pages.Requests;
using WelroMex.Pages;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelroMex.Controllers
{
    /// <summary>
    /// MVC authorization checks this role before any action in the controller runs, so each action
    /// below assumes an administrator.
    /// </summary>
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdminController : Controller
    {
        /// <summary>
        /// Used directly only by the two group actions; all other page work goes through the
        /// mediator.
        /// </summary>
        private readonly IPageService _pageService;
        private readonly IMediator _mediator;

        public AdminController(IPageService pageService, IMediator mediator)
        {
            _pageService = pageService;
            _mediator = mediator;
        }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Smtp()
        {
            return View();
        }

        public ActionResult Quota()
        {
            return View();
        }

        [HttpGet]
        public ActionResult AppPages()
        {
            return View();
        }

        [HttpGet]
        public async Task<ActionResult> AppPage(string id, CancellationToken cancellationToken)
        {
            // The mediator turns the page id into a URL, and the action answers with a redirect to
            // it instead of rendering a view.
            var redirect = await _mediator.Send(new GetAppPageRedirectionRequest(id), cancellationToken);
            return Redirect(redirect);
        }

        public ActionResult Logs()
        {
            return View();
        }

        public async Task<ActionResult> DownloadLog(string logName, CancellationToken cancellationToken)
        {
            // Declared outside the try so the catch can reach it; it is still null if Send throws,
            // hence the null-conditional dispose.
            GetLogFileResponse response = null;
            try
            {
                response = await _mediator.Send(new GetLogFileRequest(logName), cancellationToken);
                // MimeMapping chooses the content type from the name's extension, e.g. a name
                // ending in .txt gives text/plain, and the same name becomes the download file
                // name.
                return File(response.Log, MimeMapping.GetMimeMapping(response.Name), response.Name);
            }
            catch
            {
                response?.Dispose();

                // A bare throw rethrows the original exception with its stack trace after cleanup.
                throw;
            }
        }

        public ActionResult Notifications()
        {
            return View();
        }

        public ActionResult Authentication()
        {
            return View();
        }

        public ActionResult General()
        {
            return View();
        }

        public async Task<ActionResult> ExportPage(string id, CancellationToken cancellationToken)
        {
            ExportPageResponse export = null;
            try
            {
                export = await _mediator.Send(new ExportPageRequest(id), cancellationToken);
                // Exports always go out as a generic binary download under the name the response
                // supplies.
                return File(export.Stream, "application/octet-stream", export.Name);
            }
            catch
            {
                export?.Dispose();

                throw;
            }
        }

        [HttpGet]
        public ActionResult ImportPage()
        {
            // The submit URL carries the AppPages URL as its redirect query value, which the POST
            // overload below uses once the import is done; cancel goes straight to AppPages.
            return View(new AdminImportPageModel
            {
                SubmitAction = Url.Action("ImportPage", new
                {
                    redirect = Url.Action("AppPages"),
                }),
                CancelAction = Url.Action("AppPages")
            });
        }

        [HttpPost]
        public async Task<ActionResult> ImportPage(HttpPostedFileBase file, CancellationToken cancellationToken, string redirect = null)
        {
            // When no file was bound, the action answers 400 without reaching the mediator.
            if (file == null) return new HttpStatusCodeResult(HttpStatusCode.BadRequest, "Provided file is invalid or corrupt");

            await _mediator.Send(new ImportPageRequest(file.InputStream), cancellationToken);
            // With no redirect value the user lands on AppPages; otherwise the given URL is used
            // exactly as posted.
            return redirect == null ? RedirectToAction("AppPages") : Redirect(redirect);
        }

        public ActionResult License()
        {
            return View();
        }

        public ActionResult LocalUsers()
        {
            return View();
        }

        public ActionResult Integrations()
        {
            return View();
        }

        public ActionResult AppPageGroups()
        {
            var model = new AdminAppPageGroupsModel();
            var groups = _pageService.GetGroups();
            var ungroupedPages = _pageService.GetUngroupedPages();

            foreach (var group in groups)
            {
                var groupModel = new GroupModel();
                groupModel.GroupName = group.GroupName;
                groupModel.EnableMoveItems = group.EnableMoveItems;
                groupModel.MoveItemsName = group.MoveItemsName;

                foreach (var page in group.Pages)
                {
                    // Group entries hold only page identifiers, so each is looked up in the full
                    // page list, which is fetched again for every entry. Entries whose page is not
                    // found are dropped, and SingleOrDefault throws if two pages share an id.
                    var appPage = _pageService.GetPages().SingleOrDefault(p => p.Id == page.Identifier);
                    if (appPage != null)
                        groupModel.Pages.Add(new GroupPageModel(appPage));
                }

                model.Groups.Add(groupModel);
            }

            model.UngroupedPages = new System.Collections.Generic.List<GroupPageModel>();
            // Ungrouped pages come back as page objects already, so they are wrapped with no
            // lookup.
            ungroupedPages.ToList().ForEach(u =>
            {
                model.UngroupedPages.Add(new GroupPageModel(u));
            });

            return View(model);
        }

        [HttpPost]
        public ActionResult AppPageGroups(string GroupsConfiguration)
        {
            var settings = new JsonSerializerSettings();
            // StringEnumConverter lets enum values in the posted JSON be written as names.
            settings.Converters.Add(new StringEnumConverter());
            // A posted JSON null deserializes to null, in which case the stored groups are left as
            // they were.
            var groups = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<GroupModel>>(GroupsConfiguration, settings);

            if(groups != null)
            {
                // Each view model is mapped back to the stored group type, keeping only the
                // identifier of each page.
                var pageGroups = new System.Collections.Generic.List<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Group>();
                foreach (var group in groups)
                {
                    pageGroups.Add(new PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Group
                    {
                        Pages = group.Pages.Select(p => new PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Group.Page { Identifier = p.Identifier }).ToList(),
                        EnableMoveItems = group.EnableMoveItems,
                        GroupName = group.GroupName,
                        MoveItemsName = group.MoveItemsName
                    });
                }

                // The whole list, in posted order, is handed over in one call.
                _pageService.UpdateGroups(pageGroups);
            }

            return RedirectToAction("AppPages");

        }

        [HttpGet]
        public ActionResult Capture()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Reporting()
        {
            return View();
        }

        #region AppPages

        // Each page screen takes the page id as its model; the object cast keeps View from reading
        // the id as a view name.

        [HttpGet]
        public async Task<ActionResult> MTFPage(string id)
        {
            return View((object) id);
        }

        [HttpGet]
        public ActionResult BCGPage(string id)
        {
            return View((object) id);
        }

        public ActionResult WSAPage()
        {
            // Takes no id and always answers 404 with this description.
            return HttpNotFound("WSA Pages not available");
        }

        public ActionResult FUAPage(string id)
        {
            return View((object) id);
        }

        [HttpGet]
        public ActionResult RIAPage(string id)
        {
            return View((object) id);
        }

        [HttpGet]
        public ActionResult CBGPage(string id)
        {
            return View((object) id);
        }

        [HttpGet]
        public ActionResult DFAPage(string id = null)
        {
            // The id may be omitted, and the view then receives a null model.
            return View((object) id);
        }

        [HttpGet]
        public ActionResult QLAPage(string id = null)
        {
            return View((object) id);
        }

        #endregion

        public ActionResult PriraTor()
        {
            return View();
        }

        public ActionResult Payments()
        {
            return View();
        }
    }
}
