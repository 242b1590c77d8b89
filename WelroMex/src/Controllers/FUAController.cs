/*
 * Handles file uploads for pages identified by a url name, grouped into upload sessions by a
 * session id. Each action forwards its inputs to a mediator request and turns the response into a
 * view, JSON, a file or a status code. A session is filled one file per UploadFiles post, can be
 * listed, deleted from, downloaded from or shown as thumbnails, and ends with Process. Process
 * submits the session, writes an audit entry, stores a success message and redirects back to
 * Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using WelroMex.Administration;
using WelroMex.Licensing;
using WelroMex.Models.FUA;
using WelroMex.MVC.Pages.Upload.Requests;
using MediatR;
using Microsoft.AspNet.Identity;
using Serilog;

namespace WelroMex.Controllers
{
    [Authorize]
	[Licensed("FUA")]
    public class FUAController : Controller
    {
	    private readonly SettingsManager _settingsManager;
	    private readonly IMediator _mediator;
	    private readonly ILogger _logger = Log.ForContext<FUAController>();

		public FUAController(SettingsManager settingsManager, IMediator mediator)
        {
	        _settingsManager = settingsManager;
	        _mediator = mediator;
        }

	    /// <summary>
	    /// Looks up the page by url name; First throws if no upload page has that name, and by then
	    /// the submission has already gone through. The audit line goes to the application logger.
	    /// The page's audit path only decides whether the line is written at all.
	    /// </summary>
	    private void AddUploadedEntryToAuditLog(string urlName, string sessionId, IEnumerable<FUAMetaDataField> metaDataFields, IEnumerable<string> uploadedFiles)
	    {
		    var eafuaPage = _settingsManager.Cached.AppPages.OfType<FUAPage>().First(page => page.UrlName == urlName);
		    if (!string.IsNullOrEmpty(eafuaPage.AuditLogFilePath))
		    {
			    string fieldNames = "Fields:";
			    foreach (var field in metaDataFields)
			    {
				    string name = field.Name;
				    string value = field.Value;
				    // Fields a=1 and b=2 build "Fields:[a:1],[b:2],", and TrimEnd later drops the
				    // final comma.
				    fieldNames = fieldNames + string.Format("[{0}:{1}],", name, value);
				}
			    string fileNames = "Files:";
			    foreach (string file in uploadedFiles)
			    {
				    fileNames = fileNames + string.Format("{0},", file);
			    }
			    string auditEntry = string.Format("{0} completed upload {1} with sessionId '{2}' - {3} - {4}",
					User.Identity.GetUserId(), eafuaPage.PageName, sessionId, fieldNames.TrimEnd(','), fileNames.TrimEnd(','));
			    this._logger.Information(auditEntry);
			}
	    }

        public async System.Threading.Tasks.Task<ActionResult> Index(string urlname, System.Threading.CancellationToken cancellationToken)
		{

			var model = await _mediator.Send(new GetUploadFilesRequest(urlname), cancellationToken);


			return View(model);
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> Process(FormCollection formCollection, string urlname, string sessionId, System.Threading.CancellationToken cancellationToken = default)
        {
	        var result = await _mediator.Send(new SubmitUploadedFilesRequest(formCollection, urlname, sessionId), cancellationToken);
	        // The audit entry is written only after the mediator submit returns, so a failed
	        // submit leaves no audit line.
	        AddUploadedEntryToAuditLog(urlname, sessionId, FUAMetaDataField.ConvertToMetaDataFields(formCollection), result.Files);

	        // The message holds markup and the sent file count, and it survives the redirect
	        // through TempData.
	        TempData["SuccessMessage"] = string.Format("<b>Success!</b> {0} files sent to PriraTor Server for processing.", result.Count);
	        // Redirecting back to Index after the post keeps a browser refresh from resubmitting
	        // the form.
	        return RedirectToAction("Index", new {urlname});
        }

        [HttpDelete]
        public async System.Threading.Tasks.Task<ActionResult> Delete(string urlname, string sessionId, string fileName, System.Threading.CancellationToken cancellationToken)
        {
	        await _mediator.Send(new DeleteUploadFileRequest(urlname, sessionId, fileName), cancellationToken);

			return new HttpStatusCodeResult(HttpStatusCode.NoContent);
		}

        /// <summary>
        /// NoStore with a zero duration stops downloaded files from being cached anywhere.
        /// </summary>
        [HttpGet]
		[OutputCache(NoStore = true, Duration = 0)]
        public async System.Threading.Tasks.Task<ActionResult> Download(string urlname, string sessionId, string filename, System.Threading.CancellationToken cancellationToken = default)
        {
	        DownloadFileResponse response = null;
	        try
	        {
		        response = await _mediator.Send(new DownloadFileRequest(urlname, sessionId, filename), cancellationToken);
	        }
	        catch
	        {
		        response?.Dispose();
		        throw;
	        }

	        // File streams response.Data to the client under the stored file name and content
	        // type.
	        return File(response.Data, response.File.Type, response.File.Name);
        }

        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0)]
        public async System.Threading.Tasks.Task<ActionResult> Session(string urlname, string sessionId, System.Threading.CancellationToken cancellationToken = default)
        {
	        var response = await _mediator.Send(new GetSessionFilesRequest(urlname, sessionId), cancellationToken);
	        return JsonResponse(response);
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> UploadFiles(string urlname, string sessionId, System.Threading.CancellationToken cancellationToken)
        {
            // Only the first posted file is used. A post with no file at all gets a 404.
            string key = Request.Files.AllKeys.FirstOrDefault();
            if (key == null)
            {
	            return new HttpNotFoundResult();
            }

            var singleFile = Request.Files.Get(key);

			var response = await _mediator.Send(new UploadFilesRequest(urlname, sessionId, singleFile.FileName, singleFile.InputStream), cancellationToken);
            return JsonResponse(response);
        }

        private static ContentResult JsonResponse(object response)
        {
	        // Camel-case naming turns a property such as FileName into fileName in the JSON the
	        // page script reads.
	        return new ContentResult
	        {
		        Content = Newtonsoft.Json.JsonConvert.SerializeObject(response, new Newtonsoft.Json.JsonSerializerSettings {ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()}),
		        ContentType = "application/json"
	        };
        }

        /// <summary>
        /// Thumbnails may be cached by the browser for 600 seconds, so a file replaced under the
        /// same name can show a stale thumbnail for up to ten minutes.
        /// </summary>
        [HttpGet]
        [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 600)]
        public async System.Threading.Tasks.Task<ActionResult> Thumbnail(string urlname, string sessionId, string name, System.Threading.CancellationToken cancellationToken = default)
        {
	        GetSessionFileThumbnailResponse response = null;

	        try
	        {
		        response = await _mediator.Send(new GetSessionFileThumbnailRequest(urlname, sessionId, name), cancellationToken);
	        }
	        catch (Exception)
	        {
		        response?.Dispose();
		        throw;
	        }

	        return File(response.Data, response.ContentType);
		}
    }
}
