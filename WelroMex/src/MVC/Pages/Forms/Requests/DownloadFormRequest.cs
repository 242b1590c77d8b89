/*
 * Serves a stored form submission as a downloadable PDF in response to a MediatR request. The
 * handler fetches the submission by id through the mediator, then checks that it belongs to the
 * requested page and that the caller may view it. It then renders the stored form and its page
 * into a temporary file and returns a stream over that file. The check must run before any use of
 * the submission, because the query result may be null.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Generators.PDF;
using PriraTor.WebApps.Forms.Submissions.Queries;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;
using Serilog;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class DownloadFormRequestHandler : IRequestHandler<DownloadFormRequest, DownloadFormResponse>
    {
        private readonly IPermissionsService _authz;
        private readonly IFileSystem _fileSystem;
        private readonly IMediator _mediator;
        private readonly IFormStorageRepository _formStorage;
        private readonly PdfGenerator _pdfGenerator;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ILogger _logger = Log.ForContext<DownloadFormRequestHandler>();

        public DownloadFormRequestHandler(
            IPermissionsService authz,
            IFileSystem fileSystem,
            IMediator mediator,
            IFormStorageRepository formStorage,
            PdfGenerator pdfGenerator,
            IPageLocator<IFormsPage> pageLocator)
        {
            _authz = authz;
            _fileSystem = fileSystem;
            _mediator = mediator;
            _formStorage = formStorage;
            _pdfGenerator = pdfGenerator;
            _pageLocator = pageLocator;
        }

        public async Task<DownloadFormResponse> Handle(DownloadFormRequest message, CancellationToken cancellationToken)
        {
            var submission = await _mediator.Send<ISubmission>(new SubmissionQuery(message.SubmissionId), cancellationToken);

            // The submission is dereferenced below only because this call throws when it is null
            // or belongs to another page.
            guard(message, submission);

            _logger.Debug("Found submission {submissionId} for token {token}", submission.Id, message.SubmissionId);

            var form = await _formStorage.GetForm(submission.Form.Id, cancellationToken);
            var page = _pageLocator.GetPage(submission.Form.PageId);
            IBundle bundle = new StoredFormAdapter(submission.Form, form, _formStorage);

            // The temp file already exists as an empty file, which is why Truncate, which requires
            // an existing file, works below.
            var tempFile = _fileSystem.Path.GetTempFileName();

            _logger.Debug("Writing data to remporary file {path}", tempFile);

            // The write stream is disposed before the file is reopened, so its handle is closed
            // before the FileShare.None read below.
            using (var fs = _fileSystem.FileStream.Create(tempFile, FileMode.Truncate))
            {
                await _pdfGenerator.RenderForm(bundle, page, fs);
            }

            // DeleteOnClose removes the temp file once the caller disposes Data, so the caller
            // owns that stream and its cleanup.
            return new DownloadFormResponse
            {
                Data = _fileSystem.FileStream.Create(tempFile, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose),
                Filename = "submission.pdf"
            };
        }

        /// <summary>
        /// Matches the requested page's base page id against the submission's form page id, which
        /// stops a submission from being fetched under an unrelated page id; a public linked page
        /// then skips the View permission check.
        /// </summary>
        private void guard(DownloadFormRequest message, ISubmission submission)
        {
            var page = _pageLocator.GetPage(message.PageId);
            if (submission == null || page == null || page.GetBasePage().Id != submission.Form.PageId)
                throw new HttpException(404, "Submission not found");

            if (page is ILinkedFormsPage linked && linked.Link.IsPublic)
                return;

            if (!_authz.Authorize(message.User, FormsResource.ForPage(submission.Form.PageId), Operations.Forms.Page.View))
                throw new UnauthorizedAccessException();
        }
    }

    /// <summary>
    /// Carries the page id and submission id to look up, plus the principal that guard authorizes.
    /// </summary>
    public class DownloadFormRequest : IRequest<DownloadFormResponse>
    {
        public string PageId { get; }

        public Guid SubmissionId { get; }

        public IPrincipal User { get; }

        public DownloadFormRequest(string pageId, Guid submissionId, IPrincipal user)
        {
            PageId = pageId;
            SubmissionId = submissionId;
            User = user;
        }
    }
}
