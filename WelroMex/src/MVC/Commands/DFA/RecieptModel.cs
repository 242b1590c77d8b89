/*
 * Looks up a DFA submission receipt. The query carries a form id and a receipt id. The handler
 * loads the DFA page through a GetPageQuery, confirms that a submission whose id starts with the
 * receipt id exists, and then builds links for a new form and for the artifact download. The page
 * is held in an instance field between steps, so GetPage must finish before GetSubmission and
 * CreateModel run.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Services.Page;
using WelroMex.MVC.Models.DFA;
using FluentValidation;
using WelroMex.New_Business.Commands.Pages.Shared;
using WelroMex.New_Business.Services;
using WelroMex.WebAPI.Controllers;
using System.Linq;

namespace WelroMex.MVC.Commands.DFA
{
    public class RecieptQuery : IRequest<RecieptModel>
    {
        public string FormId { get; }
        public string RecieptId { get; }

        public RecieptQuery(string formId, string recieptId)
        {
            // Null, empty or whitespace-only ids are rejected at construction, before any
            // validator runs.
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentException("Parameter is empty", nameof(formId));
            }

            if (string.IsNullOrWhiteSpace(recieptId))
            {
                throw new ArgumentException("Parameter is empty", nameof(recieptId));
            }

            FormId = formId;
            RecieptId = recieptId;
        }
    }

    public class RecieptQueryValidator : AbstractValidator<RecieptQuery>
    {
        public RecieptQueryValidator()
        {
            RuleFor(command => command.FormId).NotEmpty();
            RuleFor(command => command.RecieptId).NotEmpty();
        }
    }

    
    public class RecieptQueryHandler : IRequestHandler<RecieptQuery, RecieptModel>
    {
        /// <summary>
        /// Set on each Handle call and read by the helper methods, so it is not readonly: each
        /// request replaces it.
        /// </summary>
        private IDFAPage _page;

        private readonly IMediator _mediator;
        private readonly UrlHelper _urlHelper;
        private readonly IDFAService _dfaService;

        public RecieptQueryHandler(
            IMediator mediator,
            UrlHelper urlHelper,
            IDFAService dfaService)
        {
            _mediator = mediator;
            _urlHelper = urlHelper;
            _dfaService = dfaService;
        }

        public async Task<RecieptModel> Handle(RecieptQuery message, CancellationToken ct)
        {
            _page = await GetPage(message.FormId, ct);

            // A missing submission raises SubmissionNotFoundException; otherwise the submission
            // only proves existence, because the model is built from the query's values.
            var submission = GetSubmission(message) ?? throw new SubmissionNotFoundException();

            return CreateModel(message, submission);
        }

        /// <summary>
        /// Matches by prefix, so receipt id "ab12" matches "ab12f9"; when several submissions share
        /// the prefix, the first in the service's order wins.
        /// </summary>
        private New_Core.Interfaces.Types.Pages.DFA.IDFASubmission GetSubmission(RecieptQuery message)
        {
            // Query on the datastore using a best-guess at the submission Id
            return _dfaService.GetSubmissions(_page).FirstOrDefault(submission => submission.SubmissionId.StartsWith(message.RecieptId));
        }

        /// <summary>
        /// Both the recieptId and submissionArtifactId route values are the receipt id, and both
        /// links use the page's Id.
        /// </summary>
        private RecieptModel CreateModel(RecieptQuery message, New_Core.Interfaces.Types.Pages.DFA.IDFASubmission submission)
        {
            return new RecieptModel
            {
                CreateNew = _urlHelper.Action("Generate", "DFA", new {pageId = _page.Id }),
                ArtifactLink = _urlHelper.Action("DownloadArtifact", "DFA", new { pageId = _page.Id, recieptId = message.RecieptId, submissionArtifactId = message.RecieptId }),
                ReferenceCode = message.RecieptId
            };
        }

        private async Task<IDFAPage> GetPage(string pageId, CancellationToken ct)
        {
            // Throws AppPageNotFoundException when the returned Page is null or is not an
            // IDFAPage.
            return (await _mediator.Send(new GetPageQuery(pageId), ct)).Page as IDFAPage ?? throw new AppPageNotFoundException(pageId);
        }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly.
    /// </summary>
    class SubmissionNotFoundException : System.Exception
    {
        public SubmissionNotFoundException()
        {
        }
    }
}
