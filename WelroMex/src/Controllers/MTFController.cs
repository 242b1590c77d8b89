/*
 * Serves the monitoring page screens: a list of the page's enabled observees, a folder view one
 * level deep, and file downloads. Each action first resolves the page through page management and
 * the user's view permission, then reads the page's display settings from the cached site settings
 * under the same urlname. Folder and file data come from the query service the resolver picks for
 * each observee. Parents build the breadcrumb, the node gives the current name, and children split
 * into folders and files, with files filtered by the page's excluded extensions. Downloads are
 * buffered in memory before the response is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Monitoring.Query;
using WelroMex.Administration;
using WelroMex.Models.MTF;

namespace WelroMex.Controllers
{
    /// <summary>
    /// The monitoring pages: the page's observees, then the folders and files below each, one level
    /// at a time. "folder" is the observee's id, "node" the id of a folder below it (none for the
    /// observee's top), "file" the id of a file.
    /// </summary>
    [Authorize]
    [WelroMex.Licensing.Licensed("MTF")]
    public class MTFController : Controller
    {
        /// <summary>
        /// The permission checked on every request, against the page's monitoring resource.
        /// </summary>
        private const string ViewOperation = "http://webapps.prirator.com/authorization/operations/monitoring/page#view";

        private readonly IPageManagementService _pageManagement;
        private readonly IObserveeQueryResolver _resolver;
        private readonly IPermissionsService _permissions;
        /// <summary>
        /// Source of each page's auto-refresh, download and excluded-type settings.
        /// </summary>
        private readonly SettingsManager _settingsManager;

        public MTFController(IPageManagementService pageManagement, IObserveeQueryResolver resolver, IPermissionsService permissions, SettingsManager settingsManager)
        {
            _pageManagement = pageManagement;
            _resolver = resolver;
            _permissions = permissions;
            _settingsManager = settingsManager;
        }

        [HttpGet]
        public async Task<ActionResult> Index(string urlname, string folder = null, string node = null, CancellationToken cancellationToken = default)
        {
            var page = getPage(urlname);
            // Settings are matched to the page by urlname as Id; First throws when no MTF page
            // settings carry that id.
            var settings = getSettings(urlname);

            var model = new MTFFoldersFilesModel
            {
                AutoRefresh = settings.AutoRefreshPageSeconds,
                AllowDownload = settings.AllowDownloadingFiles
            };

            // The page's own name always heads the breadcrumb and links back to the observee list.
            var breadCrumb = new List<MTFBreadCrumbItemModel>
            {
                new MTFBreadCrumbItemModel {Name = page.Name, Url = Url.Action("Index", new {urlname})}
            };

            // Without a folder, the top level shows one entry per enabled observee. Each entry's
            // count and time come from that observee's top node, which is asked for with a null
            // node.
            if (folder == null)
            {
                var folders = new List<MTFFolderModel>();
                foreach (var observee in page.Observees.Where(o => o.Enabled))
                {
                    var summary = await _resolver.For(observee).GetNode(observee, null, cancellationToken);
                    // A null item count or date is left empty rather than shown as zero.
                    folders.Add(new MTFFolderModel
                    {
                        Name = observee.Name,
                        Count = summary.Items?.ToString(),
                        DateTime = formatDate(summary.Modified),
                        ViewUrl = Url.Action("Index", new {urlname, folder = observee.Id.ToString("N")})
                    });
                }

                model.Folders = folders;
                model.BreadCrumb = breadCrumb;
                return View(model);
            }

            // Only an enabled observee of this page can be reached; anything else is a 404.
            var watched = getObservee(page, folder);
            var service = _resolver.For(watched);

            // Three separate queries on the same node: its ancestors, the node itself and its
            // direct children. A null or empty node means the observee's top.
            var parents = await service.GetParents(watched, node, cancellationToken);
            var current = await service.GetNode(watched, node, cancellationToken);
            var children = (await service.GetNodeChildren(watched, node, cancellationToken)).ToList();

            // Each ancestor links to its own level. An ancestor with an empty id links to the
            // observee's top, because node is then left out of the link.
            breadCrumb.AddRange(parents.Select(parent => new MTFBreadCrumbItemModel
            {
                Name = parent.Name,
                Url = Url.Action("Index", new {urlname, folder, node = string.IsNullOrEmpty(parent.Id) ? null : parent.Id})
            }));
            // The last crumb has no link. It shows the observee's name at the top, and otherwise
            // the current node's name.
            breadCrumb.Add(new MTFBreadCrumbItemModel {Name = string.IsNullOrEmpty(node) ? watched.Name : current.Name});

            var excluded = excludedExtensions(settings.ExcludedFileTypes);

            model.BreadCrumb = breadCrumb;
            // Only children of type directory become folders, each shown with its child count.
            model.Folders = children.Where(child => child.Type == "directory").Select(child => new MTFFolderModel
            {
                Name = child.Name,
                Count = child.Children?.ToString(),
                DateTime = formatDate(child.Modified),
                ViewUrl = Url.Action("Index", new {urlname, folder, node = child.Id})
            }).ToList();
            // Every other child is a file unless its extension is excluded; the extension is taken
            // without its dot and compared case-insensitively. For example, with 'xml; *.tmp' the
            // files report.XML and a.tmp are hidden while a.txt shows. Files get a download link
            // only when downloading is allowed.
            model.Files = children.Where(child => child.Type != "directory" && !excluded.Contains(Path.GetExtension(child.Name).TrimStart('.')))
                .Select(child => new MTFFileModel
                {
                    Name = child.Name,
                    DateTime = formatDate(child.Modified),
                    ViewUrl = settings.AllowDownloadingFiles ? Url.Action("Download", new {urlname, folder, file = child.Id}) : null
                }).ToList();

            return View(model);
        }

        [HttpGet]
        public async Task<ActionResult> Download(string urlname, string folder, string file, CancellationToken cancellationToken = default)
        {
            var page = getPage(urlname);
            // Downloads answer 404 when the page forbids them or no file id is given, even though
            // the page exists.
            if (!getSettings(urlname).AllowDownloadingFiles || string.IsNullOrEmpty(file))
            {
                return HttpNotFound();
            }

            var watched = getObservee(page, folder);
            var service = _resolver.For(watched);
            // The node lookup supplies the name used for both the content type and the download
            // file name.
            var info = await service.GetNode(watched, file, cancellationToken);

            // The file is read wholly into memory. On success MVC's FileStreamResult takes the
            // stream and disposes it after writing; on failure the stream is disposed here and the
            // error rethrown.
            var data = new MemoryStream();
            try
            {
                service.ReadFileNodeData(watched, file, data);
                // Rewinds the buffer so the response starts at the first byte.
                data.Position = 0;
                return File(data, MimeMapping.GetMimeMapping(info.Name), info.Name);
            }
            catch
            {
                data.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A page the user may not view is answered like a missing one.
        /// </summary>
        private IMonitoringPage getPage(string urlname)
        {
            var page = _pageManagement.GetPage<IMonitoringPage>(urlname);
            // A missing page and a denied view both give 404.
            if (page == null || !_permissions.Authorize(User, MonitoringResource.ForPage(page.Id), ViewOperation))
            {
                throw new HttpException(404, "Requested page could not be found");
            }

            return page;
        }

        private MTFPage getSettings(string urlname)
        {
            return _settingsManager.Cached.AppPages.OfType<MTFPage>().First(p => p.Id == urlname);
        }

        private static IObservee getObservee(IMonitoringPage page, string folder)
        {
            // Accepts the 32-digit 'N' form the links use as well as other Guid forms; anything
            // else is a 404.
            if (!Guid.TryParse(folder, out var id))
            {
                throw new HttpException(404, "Requested folder could not be found");
            }

            return page.Observees.FirstOrDefault(o => o.Id == id && o.Enabled) ??
                   throw new HttpException(404, "Requested folder could not be found");
        }

        /// <summary>
        /// Extensions listed with or without their dots and separated by commas, semicolons or
        /// spaces, for example ".xml; tmp".
        /// </summary>
        private static ISet<string> excludedExtensions(string excludedFileTypes)
        {
            // Leading asterisks and dots are stripped, so '*.xml', '.xml' and 'xml' exclude the
            // same files. '|' also separates entries, and a null or empty setting excludes
            // nothing.
            return new HashSet<string>((excludedFileTypes ?? string.Empty)
                .Split(new[] {',', ';', ' ', '|'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(extension => extension.Trim().TrimStart('*').TrimStart('.')), StringComparer.OrdinalIgnoreCase);
        }

        private static string formatDate(DateTimeOffset? modified)
        {
            // Shows the time in the server's local time zone, in the current culture's general
            // short pattern; null when no time is known.
            return modified?.ToLocalTime().ToString("g");
        }
    }
}
