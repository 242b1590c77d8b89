using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using WelroMex.MVC.Forms.Requests;
using WelroMex.MVC.Pages.Forms.Requests;
using MediatR;
using Newtonsoft.Json;

namespace WelroMex.MVC.Controllers
{
    /// <summary>
    /// The forms screens: opening a form (new, saved, by token or as a template), its style sheet,
    /// the session's attachments, submitting, the submitted and saved pages, the submitted form as
    /// PDF, and the review of a submitted form. Access is checked by the requests, since a public
    /// form opens without signing in.
    /// </summary>
    public class DFAController : Controller
    {
        private readonly IMediator _mediator;

        public DFAController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// The result may run on another thread than the request began on, after the action's awaits;
        /// the host need not carry the request's context there, and finding a view needs it.
        /// </summary>
        protected override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            System.Web.HttpContext.Current = filterContext.HttpContext.ApplicationInstance.Context;
            base.OnResultExecuting(filterContext);
        }

        /// <summary>
        /// id is the page; formId opens a saved form, token a form saved under a token, editing
        /// a template of the page.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> Generate(string id, string token, Guid? formId, string editing, CancellationToken cancellationToken)
        {
            var model = await _mediator.Send(new GenerateFormRequest(id, User)
            {
                SavedToken = token,
                Id = formId,
                Editing = editing
            }, cancellationToken);

            if (!model.TokenValid)
            {
                return RedirectToAction(nameof(TokenError), new {id, token});
            }

            return View(model);
        }

        [HttpGet]
        public async Task<ActionResult> GenerateCss(string id, CancellationToken cancellationToken)
        {
            var css = await _mediator.Send(new GenerateCss(id, User), cancellationToken);

            return Content(css.PageCustomCss + Environment.NewLine + css.LinkCustomCss, "text/css");
        }

        /// <summary>
        /// Runs the action the form posted under "ewa.action" and shows where it leads.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Submit(string id, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new SubmitFormRequest(Request.Unvalidated.Form, id, User), cancellationToken);

            if (result.Error != null)
            {
                TempData["ErrorMessage"] = result.Error;
                return RedirectToAction(nameof(Generate), new {id});
            }

            if (result.SubmissionId != null)
            {
                return RedirectToAction(nameof(Submitted), new {id, submissionId = result.SubmissionId});
            }

            if (result.SavedId != null)
            {
                return RedirectToAction(nameof(Saved), new {id, savedId = result.SavedId});
            }

            return RedirectToAction(nameof(Generate), new {id});
        }

        [HttpGet]
        public async Task<ActionResult> Submitted(string id, string submissionId, CancellationToken cancellationToken)
        {
            var model = await _mediator.Send(new SubmittedRequest(id, submissionId, User), cancellationToken);

            if (model == null)
            {
                return HttpNotFound();
            }

            return View(model);
        }

        [HttpGet]
        public async Task<ActionResult> Saved(string id, string savedId, CancellationToken cancellationToken)
        {
            return View(await _mediator.Send(new GetSavedDetailsRequest(id, savedId, User), cancellationToken));
        }

        [HttpGet]
        public async Task<ActionResult> TokenError(string id, string token, CancellationToken cancellationToken)
        {
            return View(await _mediator.Send(new TokenErrorRequest(id, token, User), cancellationToken));
        }

        /// <summary>
        /// The submitted form as PDF.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> DownloadForm(string id, Guid submissionId, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new DownloadFormRequest(id, submissionId, User), cancellationToken);

            return File(response.Data, MimeMapping.GetMimeMapping(response.Filename), response.Filename);
        }

        /// <summary>
        /// Adds the one posted file to the session's attachments.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> UploadFile(Guid sessionId, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new UploadFileRequest(sessionId), cancellationToken);

            return Content(JsonConvert.SerializeObject(response), "application/json");
        }

        [HttpGet]
        public async Task<ActionResult> DownloadFile(Guid sessionId, Guid attachmentId, CancellationToken cancellationToken)
        {
            var attachment = await _mediator.Send(new GetAttachmentRequest(sessionId, attachmentId), cancellationToken);

            return File(attachment.File.OpenRead(), MimeMapping.GetMimeMapping(attachment.Name), attachment.Name);
        }

        [HttpPost]
        public async Task<ActionResult> DeleteFile(Guid sessionId, Guid attachmentId, CancellationToken cancellationToken)
        {
            return Json(await _mediator.Send(new DeleteAttachmentRequest(sessionId, attachmentId), cancellationToken));
        }

        /// <summary>
        /// A submitted form opened for approval.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> Review(Guid id, CancellationToken cancellationToken)
        {
            return View(await _mediator.Send(new ReviewFormRequest(id), cancellationToken));
        }

        /// <summary>
        /// Runs the approval action the review posted under "ewa.action".
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Approve(Guid id, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new ApproveFormRequest(id, Request.Unvalidated.Form), cancellationToken);

            if (response.FormId == null)
            {
                return HttpNotFound();
            }

            return Redirect(response.RedirectUrl);
        }
    }
}
