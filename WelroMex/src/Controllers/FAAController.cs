/*
 * Runs the file approval workflow for FAA pages. It lists the files waiting in a page's pending
 * folders, shows one file with its configured metadata fields, streams or downloads it, and
 * carries out a user's approve, reject, route or move decision. Each data file has a sibling .xml
 * file with the same base name that holds its metadata and history, so the listing actions skip
 * .xml files and read that sidecar for each data file. Folder names travel in URLs base64-encoded
 * and are decoded for access checks, audit entries and move paths. Before any file path built from
 * request values is read or moved, IsInsideFolder checks that it resolves beneath its expected
 * base folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Xml.XPath;
using WelroMex.Injection.Aggregated;
using WelroMex.Models;
using NLog;
using WelroMex.Models.FAA;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.Notifications;
using WelroMex.Pages.FAA;
using WelroMex.Util.Filter.Configuration;
using Helpers = WelroMex.Pages.FAA.ApprovalFiles;
using LanguageLibrary.Properties;
using Microsoft.AspNet.Identity;

namespace WelroMex.Controllers
{
    /// <summary>
    /// MVC controller for FAAPage pages. GetCurrentPage, UserCanAccess and ClaimsUser come from the
    /// base class and are used below to resolve the page from the request and to check access.
    /// </summary>
    [Authorize]
    public class FAAController : AppPageController<FAAPage>
    {
        /// <summary>
        /// Used only by Process: it sends the routed-to email and adjusts the file counts when a
        /// file is moved.
        /// </summary>
        readonly NotificationsManager _notifications;
        /// <summary>
        /// Used by Detail to build the VueFields dictionary from the page's fields and the item's
        /// merged metadata.
        /// </summary>
        readonly VueHelper _vueHelper;
        /// <summary>
        /// Created directly rather than injected; Process calls Default() on it for every request,
        /// so each filter context starts fresh.
        /// </summary>
        readonly FilterContextBuilderFactory _filterContextBuilder;

        /// <summary>
        /// Process stores this in TempData and redirects to List, which reads it once into ViewBag.
        /// This happens both when the source file no longer exists and when fileId resolves outside
        /// the pending folder.
        /// </summary>
        private string FileNotFoundWarningMessage = "Warning: It appears that another user has already processed this file. Your attempt to process this file has been ignored.";

        /// <summary>
        /// The base class receives a Serilog logger scoped to this controller type.
        /// </summary>
        public FAAController(NotificationsManager notifications, AppPageControllerBaseInjectedMembers appPageControllerBaseInjectedMembers, VueHelper vueHelper) : base(appPageControllerBaseInjectedMembers, Serilog.Log.ForContext<FAAController>()) {
            _notifications = notifications;
            _vueHelper = vueHelper;
            _filterContextBuilder = new FilterContextBuilderFactory();
        }
        // GET: FAA
        public ActionResult Index(string urlname)
        {
            // A signed-in user with an email address on record is sent straight to their own
            // folder. The folder route value is the base64 of that email, so a user's pending
            // subfolder is named by their email address.
            if (urlname != null && Request.IsAuthenticated && !string.IsNullOrEmpty(Helpers.GetEmailAdressForUser(User.Identity.GetUserId())))
            {
                return RedirectToAction("List", "FAA", new { urlname, folder = EncodingHelper.ToBase64(Helpers.GetEmailAdressForUser(User.Identity.GetUserId())) });
            }
            // With no urlname, or no email for the user, the plain landing view is shown.
            return View();
        }
        /// <summary>
        /// Builds the list of pending files in one folder, oldest first. With openNextFile it
        /// instead redirects to the first file not already being processed.
        /// </summary>
        public async Task<ActionResult> List(string urlname, string folder, bool openNextFile = false)
        {
            // All FAA listing actions start with this license check and send unlicensed installs
            // to the License status page.
            if (!Helpers.LicensedToUseModule("FAA"))
            {
                return RedirectToAction("Status", "License", new { message = "It appears you are not licensed to run the File Approvals Assistant (FAA) module." });
            }
            // TempData is consumed on read, so a warning set by Process appears on this one page
            // load only.
            if (TempData["WarningMessage"] != null)
            {
                ViewBag.WarningMessage = TempData["WarningMessage"].ToString();
            }
            var approvalData = new FAAListModel(); 
            approvalData.ApprovalList = new List<FAAItem>();
            var selectedPage = GetCurrentPage();
            ViewBag.Title = selectedPage.PageName;
            ViewBag.SubTitle = LanguageLibrary.Properties.Resources.FAA_List_Title;
            approvalData.ApprovalsPageBase = selectedPage;
            // The model holds the decoded folder name. The still-encoded value is what gets passed
            // on to GetEwaFolderPath and FAAItem.
            approvalData.FolderAddress = EncodingHelper.FromBase64(folder);
            var pendingPath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending, folder: folder);

            if (Directory.Exists(pendingPath))
            {
                // Takes top-level files only and drops the sidecars. The extension is lowercased
                // first, so "A.XML" is skipped as well.
                foreach (var f in new DirectoryInfo(pendingPath).GetFiles("*", SearchOption.TopDirectoryOnly).Where(name => Path.GetExtension(name.ToString().ToLower()) != ".xml"))
                {
                    var thisRecord = new FAAItem(f, Url, urlname, folder);
                    // This check runs inside the loop, so the file chosen follows the directory's
                    // enumeration order, not the date order applied further down.
                    if (openNextFile && !thisRecord.IsCurrentlyBeingProcessed)
                    {
                        return Redirect(thisRecord.DetailUrl);
                    }
                    // The configured fields define which fields exist. The values read from this
                    // file's sidecar are then merged into that fresh list.
                    var metaDataFromXMLFile = Helpers.GetMetaDataFromXmlFile(f.FullName, selectedPage);
                    var metaDataFields = selectedPage.Fields.Select(field => field.ToItemMetaDataField()).ToList();
                    Helpers.CombineConfiguredFieldsWithXmlMetaDataFields(metaDataFields, metaDataFromXMLFile);
                    thisRecord.MetaDataFields = metaDataFields;

                    thisRecord.History = Helpers.GetHistoryFromXmlFile(f.FullName);
                    approvalData.ApprovalList.Add(thisRecord);
                    var lastHistory = thisRecord.History.LastOrDefault();
                    // If the latest history entry is a "route" (matched in any case), the item is
                    // flagged with that entry as its current redirect, so the view can show who
                    // sent it here.
                    if (lastHistory != null && string.Equals(lastHistory.Action, "route", StringComparison.OrdinalIgnoreCase))
                    {
                        thisRecord.CurrentRedirect = lastHistory;
                    }
                }
            }

            // Managers get the overview and search links. Other users, on pages that enforce
            // folder security, are sent back to Index unless they have access to the decoded
            // folder.
            if (Request.IsAuthenticated)
            {
                if (PermissionHelper.PermissionForPage(selectedPage,
                        AuthenticationService.MapAuthenticatedUser(User)) ==
                    PermissionLevel.Manager)
                {
                    approvalData.ShowOverviewLink = true;
                    approvalData.ShowSearchLink = true;
                }
                else
                {
                    if (selectedPage.EnforceFolderSecurity && !Helpers.DoesUserHaveAccessToFolder(User.Identity.GetUserId(), approvalData.FolderAddress))
                    {
                        return RedirectToAction("Index", new {urlname});
                    }
                }
            }
            // FileCreatedDate is a string and is parsed here for sorting, so a value
            // DateTime.Parse cannot read throws at this point. Ascending order puts the oldest
            // file first.
            approvalData.ApprovalList = approvalData.ApprovalList.OrderBy(e => DateTime.Parse(e.FileCreatedDate)).ToList();
            approvalData.ShowSummaryByDefault = selectedPage.ShowSummaryByDefault;
            return View(approvalData);
        }

        /// <summary>
        /// Manager-only summary with one row per subfolder of the page's pending directory, giving
        /// its file count and the newest creation time.
        /// </summary>
        public async Task<ActionResult> Overview(string urlname)
        {
            if (!Helpers.LicensedToUseModule("FAA"))
            {
                return RedirectToAction("Status", "License", new { message = "It appears you are not licensed to run the File Approvals Assistant (FAA) module." });
            }
            FAAOverviewModel overviewData = new FAAOverviewModel();
            overviewData.ApprovalOverviewList = new List<FAAOverviewItem>();
            var selectedPage = GetCurrentPage();
            ViewBag.Title = selectedPage.PageName;
            ViewBag.SubTitle = "Overview";
            overviewData.ApprovalsPageBase = selectedPage;
            // Unlike List, this page has no fallback for non-managers: any authenticated
            // non-manager is redirected to Index.
            if (Request.IsAuthenticated && PermissionHelper.PermissionForPage(selectedPage, AuthenticationService.MapAuthenticatedUser(User)) != PermissionLevel.Manager)
            {
                return RedirectToAction("Index", new{ urlname });
            }
            // Called without a folder, this gives the pending root that holds the per-user
            // subfolders.
            var pendingPath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending);
            if (Directory.Exists(pendingPath))
            {
                foreach (var folder in new System.IO.DirectoryInfo(pendingPath).GetDirectories())
                {
                    // This is a lazy query, so Any and Count below each enumerate the folder
                    // again.
                    var files = folder.GetFiles("*", SearchOption.TopDirectoryOnly).Where(name => Path.GetExtension(name.ToString().ToLower()) != ".xml");
                    var folderOpenUrl = Url.Action("List", "FAA", new { urlname, folder = EncodingHelper.ToBase64(folder.Name) });

                    if (files.Any())
                    {
                        // GetFileSystemInfos also returns subdirectories, so their creation times
                        // take part in picking the newest entry. The .xml filter still applies.
                        var filesByMostRecentDate = folder.GetFileSystemInfos("*", SearchOption.TopDirectoryOnly).Where(name => Path.GetExtension(name.ToString().ToLower()) != ".xml")
                            .OrderByDescending(fi => fi.CreationTime).First();
                        var thisFolderOverview = new FAAOverviewItem(folder.Name, files.Count().ToString(), filesByMostRecentDate.CreationTime, folderOpenUrl );
                        overviewData.ApprovalOverviewList.Add(thisFolderOverview);
                    }
                    else
                    {
                        // An empty folder still gets a row, with count "0" and no date, using the
                        // constructor without a timestamp.
                        var thisFolderOverview = new FAAOverviewItem(folder.Name, files.Count().ToString(), folderOpenUrl);
                        overviewData.ApprovalOverviewList.Add(thisFolderOverview);
                    }
                }
            }

            return View(overviewData);
        }
        /// <summary>
        /// Manager-only search. It looks in every pending subfolder for files whose chosen metadata
        /// field contains the search text.
        /// </summary>
        public async Task<ActionResult> Search(string searchTextBox, string searchDropDown, string urlname)
        {
            if (!Helpers.LicensedToUseModule("FAA"))
            {
                return RedirectToAction("Status", "License", new { message = "It appears you are not licensed to run the File Approvals Assistant (FAA) module." });
            }
            var approvalSearchData = new FAASearchModel(); 
            var selectedPage = GetCurrentPage();
            ViewBag.Title = selectedPage.PageName;
            ViewBag.SubTitle = "Search";
            approvalSearchData.ApprovalsPageBase = selectedPage;
            if (Request.IsAuthenticated && PermissionHelper.PermissionForPage(selectedPage, AuthenticationService.MapAuthenticatedUser(User)) != PermissionLevel.Manager)
            {
                return RedirectToAction("Index", new { urlname });
            }
            // On the first visit, with no inputs, the empty form is shown and ApprovalFolders
            // stays null. An empty search text matches every field with a non-null value, because
            // "".Contains check is true for any string.
            if (searchDropDown != null && searchTextBox != null)
            {
                approvalSearchData.ApprovalFolders = new List<FAAItemsFolder>();
                ViewBag.SubTitle = "Search Results";
                var pendingPath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending);
                if (Directory.Exists(pendingPath))
                {
                    foreach (var folder in new System.IO.DirectoryInfo(pendingPath).GetDirectories())
                    {
                        var folderOpenUrl = Url.Action("List", new { urlname, folder = EncodingHelper.ToBase64(folder.Name) });

                        var thisFolderApprovalItems = new FAAItemsFolder();
                        thisFolderApprovalItems.ApprovalItems = new List<FAAItem>();
                        thisFolderApprovalItems.FolderName = folder.Name;
                        thisFolderApprovalItems.FolderUrl = folderOpenUrl;

                        foreach (var f in folder.GetFiles("*", SearchOption.TopDirectoryOnly).Where(name => Path.GetExtension(name.ToString().ToLower()) != ".xml"))
                        {
                            var metaDataFromXMLFile = Helpers.GetMetaDataFromXmlFile(f.FullName, selectedPage);
                            var metaDataFields = selectedPage.Fields.Select(field => field.ToItemMetaDataField()).ToList();
                            Helpers.CombineConfiguredFieldsWithXmlMetaDataFields(metaDataFields, metaDataFromXMLFile);

                            // The field is found by exact name; the match is case-insensitive. For
                            // example, "ACME Ltd" matches the text "acme".
                            var matchedField = metaDataFields.Find(field => field.FieldName == searchDropDown);
                            if (matchedField != null && matchedField.SelectedValue != null && matchedField.SelectedValue.ToLower().Contains(searchTextBox.ToLower()))
                            {
                                // The matched field is forced into the summary so the result shows
                                // why it was found.
                                matchedField.ShowInSummary = true;
                                var thisRecord = new FAAItem(f, Url, urlname, EncodingHelper.ToBase64(folder.Name));
                                thisRecord.MetaDataFields = metaDataFields;
                                thisFolderApprovalItems.ApprovalItems.Add(thisRecord);
                            }

                        }
                        // Folders with no hits are left out of the results.
                        if (thisFolderApprovalItems.ApprovalItems.Count > 0)
                        {
                            approvalSearchData.ApprovalFolders.Add(thisFolderApprovalItems);
                        }

                    }
                }
            }
            return View(approvalSearchData);
        }
        /// <summary>
        /// Shows one pending file with its merged metadata, history and viewer URL. Any file that
        /// is missing, or whose path escapes the folder, leads back to the List page.
        /// </summary>
        public async Task<ActionResult> Detail(string urlname, string folder, string fileId, string returnUrl)
        {
            ViewBag.FullWidth = true;
            ViewBag.UrlName = urlname;
            ViewBag.Folder = folder;
            ViewBag.FileID = fileId;
            ViewBag.ReturnUrl = returnUrl;
            var selectedPage = GetCurrentPage();
            var detailPendingPath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending, folder: folder);
            var sourceFilePath = Path.Combine(detailPendingPath, fileId);
            // IsInsideFolder rejects fileId values such as "..\\other\\x.pdf" that would resolve
            // outside the pending folder.
            if (IsInsideFolder(detailPendingPath, sourceFilePath) && System.IO.File.Exists(sourceFilePath))
            {
                var thisRecord = new FAAItem(new System.IO.FileInfo(sourceFilePath), Url, urlname, folder);
                var model = new FAAModel();
                model.ApprovalItem = thisRecord;
                var metaDataFromXMLFile = Helpers.GetMetaDataFromXmlFile(sourceFilePath, selectedPage);
                var metaDataFields = selectedPage.Fields.Select(field => field.ToItemMetaDataField()).ToList();

                // The XML values must be merged into the configured fields first, because the
                // lookup, move-to and Vue steps that follow work on that merged list.
                Helpers.CombineConfiguredFieldsWithXmlMetaDataFields(metaDataFields, metaDataFromXMLFile);
                Helpers.ProcessConfiguredLookupFields(selectedPage.Fields, metaDataFields);
                Helpers.PopulateSelectedValuesForMoveFileToFields(metaDataFields, selectedPage.PendingDirectory);
                Helpers.GetExistingXmlDataForVueFields(selectedPage.Fields, metaDataFields, sourceFilePath, selectedPage);
                
                model.ApprovalItem.MetaDataFields = metaDataFields;
                
                model.ApprovalsPageBase = selectedPage;
                //Check if last history is a redirect. Then make this item a redirected item.
                model.ApprovalItem.History = Helpers.GetHistoryFromXmlFile(sourceFilePath);
                var lastHistory = model.ApprovalItem.History.LastOrDefault();
                if (lastHistory != null && string.Equals(lastHistory.Action, "route", StringComparison.OrdinalIgnoreCase))
                {
                    model.ApprovalItem.CurrentRedirect = lastHistory;
                }

                
                ViewBag.Title = selectedPage.PageName;
                ViewBag.SubTitle = Resources.FAA_ViewFile_Title;
                
                ViewBag.HideHeading = true;
                // PDFs are shown through the bundled pdf.js viewer. The original DisplayUrl is
                // URL-encoded into its file query, so "/FAA/DisplayFile?x=1" becomes
                // "viewer.html?file=%2fFAA%2fDisplayFile%3fx%3d1". The MIME type is then cleared.
                if (model.ApprovalItem.FileMimeType.Contains("pdf"))
                {
                    model.ApprovalItem.DisplayUrl = Url.Content("~/Content/pdfjs/web/viewer.html?file=" + System.Web.HttpUtility.UrlEncode(model.ApprovalItem.DisplayUrl));
                    model.ApprovalItem.FileMimeType = "";
                }
                // This folder check comes after the model is built, but still before the file is
                // recorded as being processed and before the view is returned.
                if (Request.IsAuthenticated && PermissionHelper.PermissionForPage(selectedPage, AuthenticationService.MapAuthenticatedUser(User)) != PermissionLevel.Manager)
                {
                    if (selectedPage.EnforceFolderSecurity &&
                        !Helpers.DoesUserHaveAccessToFolder(User.Identity.GetUserId(), EncodingHelper.FromBase64(folder)))
                    {
                        return RedirectToAction("Index", new {urlname});
                    }
                }

                // Records this file against the current user every time the detail view is served.
                Startup.CurrentlyProcessingFiles.AddFileToList(sourceFilePath, User.Identity.GetUserId());

                ViewBag.VueFields = _vueHelper.AddFieldsToDictionary(selectedPage.Fields, model.ApprovalItem.MetaDataFields);

                return View(model);
            }
            return RedirectToAction("List", new { urlname, folder });
        }

        /// <summary>
        /// Streams the file inline. FileStreamResult disposes the stream once the response is
        /// written.
        /// </summary>
        public async Task<ActionResult> DisplayFile(string urlname, string folder, string fileId)
        {
            // IsFolderDenied is checked before any path work, and a denial looks the same as a
            // missing file.
            if (IsFolderDenied(GetCurrentPage(), folder)) return HttpNotFound();
            var pendingPath = await Helpers.GetEwaFolderPath(GetCurrentPage(), Helpers.PathTypes.Pending, folder: folder);
            var thisFilePath = Path.Combine(pendingPath, fileId);

            if (IsInsideFolder(pendingPath, thisFilePath) && System.IO.File.Exists(thisFilePath))
            {
                return new FileStreamResult(new FileStream(thisFilePath, FileMode.Open),
                    System.Web.MimeMapping.GetMimeMapping(thisFilePath));
            }
            return HttpNotFound();
        }
        /// <summary>
        /// Reads the whole file into memory and sends it as an attachment named by fileId.
        /// </summary>
        public async Task<ActionResult> DownloadFile(string urlname, string folder, string fileId)
        {
            if (IsFolderDenied(GetCurrentPage(), folder)) return HttpNotFound();
            var pendingPath = await Helpers.GetEwaFolderPath(GetCurrentPage(), Helpers.PathTypes.Pending, folder: folder);
            var thisFilePath = Path.Combine(pendingPath, fileId);
            if (IsInsideFolder(pendingPath, thisFilePath) && System.IO.File.Exists(thisFilePath))
            {
                var fileBytes = System.IO.File.ReadAllBytes(thisFilePath);

                return File(fileBytes, System.Web.MimeMapping.GetMimeMapping(thisFilePath), fileId);
            }
            return HttpNotFound();
        }
        /// <summary>
        /// Serves files from the page's exceptioned archive. The page is found by urlname rather
        /// than GetCurrentPage, and First throws if no FAAPage has that url name.
        /// </summary>
        public async Task<ActionResult> DownloadArchivedFile(string urlname, string folder, string fileId)
        {
            var archivePage = Startup.AppSetting.AppPages.OfType<FAAPage>().First(page => page.UrlName == urlname);
            if (!UserCanAccess(archivePage) || IsFolderDenied(archivePage, folder)) return HttpNotFound();
            var exceptionedPath = await Helpers.GetEwaFolderPath(archivePage, Helpers.PathTypes.ExceptionedArchive, folder: folder);
            var thisFilePath = Path.Combine(exceptionedPath, fileId);
            if (IsInsideFolder(exceptionedPath, thisFilePath) && System.IO.File.Exists(thisFilePath))
            {
                var fileBytes = System.IO.File.ReadAllBytes(thisFilePath);

                return File(fileBytes, System.Web.MimeMapping.GetMimeMapping(thisFilePath), fileId);
            }
            return HttpNotFound();
        }

        /// <summary>
        /// Decides which history node, audit entry and notifications Process writes after the file
        /// has moved.
        /// </summary>
        private enum ApprovalAction { Approve, Reject, Route, MoveFile }

        /// <summary>
        /// True only when the user is authenticated, the page enforces folder security, the user is
        /// not a manager, and the user has no access to the decoded folder. Managers and pages
        /// without enforcement are never denied.
        /// </summary>
        private bool IsFolderDenied(FAAPage page, string folder)
        {
            return Request.IsAuthenticated && page.EnforceFolderSecurity
                && PermissionHelper.PermissionForPage(page, AuthenticationService.MapAuthenticatedUser(User)) != PermissionLevel.Manager
                && !Helpers.DoesUserHaveAccessToFolder(User.Identity.GetUserId(), EncodingHelper.FromBase64(folder));
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, which resolves ".." segments. An empty base
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string filePath)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling folder with the same prefix from passing.
            // With base "C:\\Pending", "C:\\PendingOther\\f.pdf" fails, while "C:\\Pending\\f.pdf"
            // passes. The comparison ignores case.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Applies the posted decision to one pending file. In order, it builds the new sidecar,
        /// works out the destination, saves the sidecar there, moves the file, and then writes the
        /// history, audit and notification entries for that action.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Process(FormCollection formCollection, string urlname, string folder, string fileId, string buttonAction, string returnUrl, string routeTargetUser, string routeComments, string routeTargetPage, string rejectComments, string moveFileField)
        {
            var logger = LogManager.GetLogger("General");

            var selectedPage = GetCurrentPage();
            if (!UserCanAccess(selectedPage)) return new HttpNotFoundResult("Could not find page");
            if (IsFolderDenied(selectedPage, folder)) return RedirectToAction("Index", new {urlname});

            var sourcePendingPath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending, folder: folder);
            var sourceFilePath = Path.Combine(sourcePendingPath, fileId);
            // A path that escapes the pending folder gets the same warning and redirect as a file
            // that is already gone.
            if (!IsInsideFolder(sourcePendingPath, sourceFilePath))
            {
                TempData["WarningMessage"] = FileNotFoundWarningMessage;
                return RedirectToAction("List", new {urlname, folder});
            }
            // The sidecar path is the source path with its extension swapped, so "a.pdf" pairs
            // with "a.xml".
            var sourceXmlPath = Path.ChangeExtension(sourceFilePath, ".xml");
            
            // Output files get a fresh GUID name unless the page keeps the source base name. The
            // source extension is added back when the destination is built.
            var newFileName = Guid.NewGuid().ToString();
            if (selectedPage.KeepFileNameOnOutput)
            {
                newFileName = Path.GetFileNameWithoutExtension(sourceFilePath);
            }
           
            // Builds the new sidecar from the existing one together with the posted form, the
            // button action and the current user.
            var xmlDocument = Helpers.CreateEwaXmlDocument(sourceXmlPath, fileId, buttonAction, Request, User,
                formCollection, selectedPage.Fields);

            // Flattens the MetaData children into a name-to-value map. ToDictionary throws if two
            // children share a local name.
            var xmlDoc = xmlDocument.XPathSelectElements("/EWA-File/MetaData/*").ToDictionary(el => el.Name.LocalName,el => el.Value);


            var filterContextBuilder = _filterContextBuilder.Default();

            // The metadata values are exposed to the filter runtime under the member "fields".
            // Only the approve branch passes filterHelper on to GetEwaFolderPath.
            var filterObjectData = new Util.Filter.Data.FilterObjectData("fields");

            foreach (var i in xmlDoc)
            {
                filterObjectData.Add(new Util.Filter.Data.FilterPrimitive<string>(i.Key,i.Value));
            }
            filterContextBuilder.AddMember(filterObjectData);

            var filterContext = filterContextBuilder.Build();
            var filterHelper = new Util.Filter.Runtime.FilterHelper(filterContext);
            
            var sourceFileExtension = Path.GetExtension(sourceFilePath);

            var destFilePath = string.Empty;
            var approvalAction = ApprovalAction.Approve;
            AppPage targetPageBase = null;
            MoveFileLocation destMoveFileLocation = new MoveFileLocation();

            // buttonAction is compared case-sensitively. A value matching none of the branches
            // leaves destFilePath empty and approvalAction at Approve.
            if (buttonAction == "approve")
            {
                var destPendingFilePath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Submitted, folder:folder, filterHelper: filterHelper);
                destFilePath = Path.Combine(destPendingFilePath, newFileName + sourceFileExtension);
                approvalAction = ApprovalAction.Approve;
            }
            else if (buttonAction == "reject")
            {
                var destExceptionedFilePath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Exceptioned, folder);
                destFilePath = Path.Combine(destExceptionedFilePath, newFileName + sourceFileExtension);
                approvalAction = ApprovalAction.Reject;
            }
            else if (buttonAction == "route")
            {
                //First get page from default page route, then check the page route setting to see if it is user selectable and there has been
                //a page entered in the user selection box. If its a good page then select it and route it as normal.
                //If validation was set up correctly this shouldn't need to be double checked but just to be safe.
                targetPageBase = Startup.AppSetting.AppPages.Find(m => m.UrlName == selectedPage.DefaultRoutePage);
                // The page's default route target is found with Find and may be null. A
                // user-chosen page overrides it, and First throws if no FAAPage has that url name.
                if (selectedPage.UserSelectablePageRoute && !string.IsNullOrEmpty(routeTargetPage))
                {
                    targetPageBase = Startup.AppSetting.AppPages.OfType<FAAPage>().First(p => p.UrlName == routeTargetPage);
                }
                if (targetPageBase != null)
                {
                    var destPendingFilePath = await Helpers.GetEwaFolderPath(targetPageBase, Helpers.PathTypes.Pending, folder: routeTargetUser);
                    destFilePath = Path.Combine(destPendingFilePath, newFileName + sourceFileExtension);
                }
                else
                {
                    // With no target page, the file is routed to routeTargetUser's folder under
                    // the current page's pending path.
                    var destPendingFilePath = await Helpers.GetEwaFolderPath(selectedPage, Helpers.PathTypes.Pending, folder: routeTargetUser);
                    destFilePath = Path.Combine(destPendingFilePath, newFileName + sourceFileExtension);
                }
                approvalAction = ApprovalAction.Route;
                
            }
            else if (buttonAction == "movefile")
            {
                // The posted value under the field's name is the chosen location's Name. That name
                // is looked up in the field's configured locations, and both First calls throw if
                // there is no match.
                var mvField = selectedPage.Fields.OfType<MoveFileToField>().First(name => name.FieldName == moveFileField);
                
                //This is the field name "location" as a post name, so we need to grab that first and then use it to find the actual folder path that is stored in the config.
                var moveLocation = formCollection[moveFileField];
                destMoveFileLocation = mvField.Locations.First(loc => loc.Name == moveLocation);
                // The location is app-relative and mapped with Server.MapPath. The move keeps the
                // original fileId as its name and ignores newFileName, under the decoded folder
                // name.
                destFilePath =
                    Path.Combine(Server.MapPath(destMoveFileLocation.Location), EncodingHelper.FromBase64(folder),
                        fileId);
                approvalAction = ApprovalAction.MoveFile;
            }

            logger.Debug("Checking if file exists {0}", sourceFilePath);

            // Existence is checked only after the destination is worked out. A file already moved
            // by another user ends here with the warning.
            if (!System.IO.File.Exists(sourceFilePath))
            {
                logger.Info("File user is trying to process doesn't exist anymore so letting the user know and redirecting them to file list.");
                TempData["WarningMessage"] = FileNotFoundWarningMessage;
                return RedirectToAction("List", new {urlname, folder});
            }

            // The returned path replaces the destination, and the sidecar path is derived from
            // that final name so the two stay paired.
            destFilePath = Helpers.NextAvailableFilename(destFilePath);
            var destXmlPath = Path.ChangeExtension(destFilePath, ".xml");

            //copy xml document
            Helpers.CreateFolderStructureIfNeeded(destFilePath);
            // The new sidecar is saved before the data file moves. History nodes added later edit
            // this saved copy.
            xmlDocument.Save(destXmlPath);
            //now move the actual file (currentFileName)
            Helpers.MoveFileToPath(sourceFilePath, destFilePath);
            //Add Route/Redirect node to xml file so its clear from the xml who made the routing decision.
            
            if (approvalAction == ApprovalAction.Route)
            {
                AddRouteEntryToAuditLog(urlname, EncodingHelper.FromBase64(folder), fileId, routeTargetUser);
                // ChangeExtension adds the dot itself, so this equals destXmlPath.
                var filename = Path.ChangeExtension(destFilePath, "xml");
                var emailAdress = ClaimsUser?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value;
                // The route history node names the sender's email claim, the target folder, the
                // source page and the target page (null when routed within the page).
                Helpers.AddRouteNodeToHistory(filename, emailAdress, "route", routeComments, routeTargetUser, GetCurrentPage().UrlName, targetPageBase?.UrlName);
                _notifications.SendRoutedToEmail(selectedPage, routeTargetUser, routeTargetUser, new FileInfo(destFilePath));
            }

            // The old sidecar is removed only when the new one went to a different path, so a
            // sidecar saved onto its own source path is kept.
            if (System.IO.File.Exists(sourceXmlPath) && sourceXmlPath != destXmlPath)
            {
                System.IO.File.Delete(sourceXmlPath);
            }

            if (approvalAction == ApprovalAction.Approve)
            {
                //now Record the submit in the audit log
                AddEntryToAuditLog(urlname, EncodingHelper.FromBase64(folder), fileId, formCollection, approvalAction);
                var filename = Path.ChangeExtension(destFilePath, "xml");
                var emailAdress = ClaimsUser?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value;
                Helpers.AddSubmittedNodeToHistory(filename, emailAdress, urlName: selectedPage.UrlName);
            }
            else if (approvalAction == ApprovalAction.Reject)
            {
                AddEntryToAuditLog(urlname, EncodingHelper.FromBase64(folder), fileId, formCollection, approvalAction);
                var filename = Path.ChangeExtension(destFilePath, "xml");
                var emailAdress = ClaimsUser?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value;
                // The rejection comments are stored in the exceptioned history node of the new
                // sidecar.
                Helpers.AddExceptionedNodeToHistory(filename, emailAdress, rejectComments, urlName: selectedPage.UrlName);
            }
            else if (approvalAction == ApprovalAction.MoveFile)
            {
                // The file count moves from the source pending folder to the move location for
                // this folder.
                _notifications.IncrementFileCount(destMoveFileLocation.Location, EncodingHelper.FromBase64(folder));
                _notifications.DecrementFileCount(selectedPage.PendingDirectory, EncodingHelper.FromBase64(folder));
                
                if (string.IsNullOrEmpty(returnUrl))
                {
                    // Defaulting returnUrl here lets the detail page of the receiving module come
                    // back to this list.
                    returnUrl = Url.Action("List", new {urlname, folder});
                }
                // The first FAA page whose PendingDirectory appears in the location string wins,
                // and FAA pages are checked before RIA pages. If none matches, control falls
                // through to the normal redirects.
                foreach (var faa in Startup.AppSetting.AppPages.OfType<FAAPage>())
                {
                    if (destMoveFileLocation.Location.Contains(faa.PendingDirectory))
                    {
                        return RedirectToAction("Detail", "FAA", new {urlname = faa.UrlName, folder, fileId, returnUrl});
                    }
                }
                foreach (var ria in Startup.AppSetting.AppPages.OfType<RIAPage>())
                {
                    if (ria.PendingDirectory != null && destMoveFileLocation.Location.Contains(ria.PendingDirectory))
                    {
                        return RedirectToAction("Detail", "RIA", new { urlname = ria.UrlName, folder, fileId, returnUrl});
                    }
                    
                }
                
                
            }

            // returnUrl is followed only when Url.IsLocalUrl accepts it. Otherwise the list
            // reopens and moves on to the next file if the page has AutoOpenNextFile.
            if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
            {
                return Redirect(returnUrl);
            }
            return RedirectToAction("List", new { urlname, folder, openNextFile = selectedPage.AutoOpenNextFile });
        }

        /// <summary>
        /// Writes one line through the NLog logger named by urlName. It is skipped when the current
        /// page has no AuditLogFilePath; nothing in this method itself uses that path.
        /// </summary>
        private void AddEntryToAuditLog(string urlName, string folder, string fileName, FormCollection collection, ApprovalAction action)
        {
            // If there is no audit log path set, just abort
            if (string.IsNullOrEmpty(GetCurrentPage().AuditLogFilePath))
            {
                return;
            }
            var fields = "Fields:";
            // Enumerating a FormCollection yields its keys, and null keys are skipped. Keys
            // Name=Ann and Amount=5 give "Fields:[Name:Ann],[Amount:5]" once the trailing comma is
            // trimmed.
            foreach (var key in collection)
            {
                var formKeyName = key as string;
                if (formKeyName != null)
                {
                    var formValue = collection[formKeyName];
                    fields += string.Format("[{0}:{1}],", formKeyName, formValue);
                }
            }

            var entry = string.Empty;
            // Only Approve and Reject produce text. Any other action would log an empty entry.
            if (action == ApprovalAction.Approve)
            {
                entry = string.Format("{0} approved the file {1} - {2}", folder, fileName, fields.TrimEnd(','));
            }
            else if (action == ApprovalAction.Reject)
            {
                entry = string.Format("{0} rejected the file {1} - {2}", folder, fileName, fields.TrimEnd(','));
            }
            // Add to the log

            var logger = LogManager.GetLogger(urlName);
            logger.Info("{0}", entry);
        }
        /// <summary>
        /// Writes one routing line through the NLog logger named by urlName, in the form
        /// "&lt;source folder&gt; routed the file &lt;name&gt; to &lt;target&gt;". It is skipped
        /// under the same AuditLogFilePath rule as AddEntryToAuditLog.
        /// </summary>
        private void AddRouteEntryToAuditLog(string urlName, string folder, string fileName, string destFolder)
        {
            // If there is no audit log path set, just abort
            if (string.IsNullOrEmpty(GetCurrentPage().AuditLogFilePath))
            {
                return;
            }

            var entry = string.Format("{0} routed the file {1} to {2}", folder, fileName, destFolder);

            var logger = LogManager.GetLogger(urlName);
            logger.Info("{0}", entry);
        }
    }
}
