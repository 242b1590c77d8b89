/*
 * Turns a DFA form post into a domain command and chooses where the browser goes next. When the
 * message carries a template being edited, the form is saved as that template and the user returns
 * to the account info page. Otherwise the posted form action selects save, delete or submit, the
 * domain ProcessCommand is sent through MediatR, and the type of its result picks the redirect.
 * ProcessCommandContext forwards Page to the domain context, and the handler reads Page only after
 * the domain command has been sent.
 */
using System.Threading;
using MediatR;
using WelroMex.New_Business.Commands.Account.Templates;
using WelroMex.New_Business.Forms.Fields;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Services.Page;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.New_Business.Contexts.Pages.DFA;
using WelroMex.New_Business.Commands.Pages.DFA;
using Serilog;
using System.Threading.Tasks;
using System.Linq;
using WelroMex.New_Business.Contexts;
using ProcessCommand = WelroMex.MVC.Commands.DFA.ProcessCommand;
using System.Web.Mvc;

namespace WelroMex.MVC.Commands.DFA
{
    /// <summary>
    /// Getting and setting Page go straight to the wrapped domain context, so both interfaces see
    /// the same page.
    /// </summary>
    [ContextObject]
    class ProcessCommandContext : IProcessCommandContext
    {
        private readonly New_Business.Contexts.Pages.DFA.IProcessCommandContext _context;

        public ProcessCommandContext(New_Business.Contexts.Pages.DFA.IProcessCommandContext context)
        {
            _context = context;
        }

        public IDFAPage Page
        {
            get { return _context.Page; }
            set { _context.Page = value; }
        }
    }

    internal class ProcessCommandHandler : IRequestHandler<ProcessCommand, ProcessResult>
    {
        private readonly IMediator _mediator;

        private readonly UrlHelper _urlHelper;
        private readonly MvcFormFieldCollectionProxy.Factory _fieldCollectionFactory;
        private readonly IProcessCommandContext _context;
        private readonly ILogger _logger;

        public ProcessCommandHandler(
            IMediator mediator,
            UrlHelper urlHelper,
            MvcFormFieldCollectionProxy.Factory fieldCollectionFactory,
            IProcessCommandContext context,
            ILogger logger)
        {
            _mediator = mediator;
            _urlHelper = urlHelper;
            _fieldCollectionFactory = fieldCollectionFactory;
            _context = context;
            _logger = logger;
        }

        public async Task<ProcessResult> Handle(ProcessCommand message, CancellationToken ct)
        {
            // A template edit skips the form action entirely, so a save, delete or submit choice
            // in the form is not used on this path.
            if (message.EditingTemplate != null)
            {
                return await SaveTemplateCommand(message, ct);
            }

            var c = MapToDomainRequest(message, ct);
            var subResult = await _mediator.Send(c, ct);

            // Default target is the Generate page when the page asks for a new form after
            // processing, otherwise null; the switch below may replace it.
            var result = new ProcessResult
            {
                RedirectTarget = 
                    _context.Page.GenerateNew 
                    ? _urlHelper.Action("Generate", "DFA", new { pageId = message.PageId }) 
                    : null
            };

            // Submit and save results override the default with the receipt or saved page keyed by
            // their reference token; a TemplateSavedResult or any other result type keeps the
            // default, so on a page with GenerateNew false it stays null.
            switch (subResult)
            {
                case SubmitResult submitResult:
                    result.RedirectTarget =
                        _urlHelper.Action("Reciept", "DFA", new { pageId = message.PageId, recieptId = submitResult.ReferenceToken });
                    break;

                case TemplateSavedResult _:
                    break;

                case SaveResult saveResult:
                    result.RedirectTarget =
                       _urlHelper.Action("Saved", "DFA", new { pageId = message.PageId, token = saveResult.ReferenceToken });
                    break;
            }

            return result;
        }

        /// <summary>
        /// After the template save completes, the user is always sent to Account/Info, whatever the
        /// page's settings.
        /// </summary>
        private async Task<ProcessResult> SaveTemplateCommand(ProcessCommand message, CancellationToken ct)
        {
            var fieldCollection =
                _fieldCollectionFactory(message.Form);

            var command = 
                new SaveTemplateCommand(
                    message.SessionId, 
                    message.EditingTemplate, 
                    fieldCollection, 
                    message.PageId);

            await _mediator.Send(command, ct);

            return new ProcessResult
            {
                RedirectTarget = _urlHelper.Action("Info", "Account", null)
            };
        }

        private New_Business.Commands.Pages.DFA.ProcessCommand MapToDomainRequest(
            ProcessCommand message,
            CancellationToken ct)
        {
            var submissionAction = default(IProcessAction);
            // An absent action field gives null, which is logged as none and later treated as a
            // submit.
            var actionString = message.Form["multipart-formAction"];

            _logger.Verbose("Form Action: {actionString}", actionString ?? "none");

            var fieldCollection =
                _fieldCollectionFactory(message.Form
            );

            // Only the exact strings save and delete are matched; any other value, including null
            // or a different casing such as Save, becomes a SubmitAction.
            switch (actionString)
            {
                case "save":
                    submissionAction = new SaveAction(message.SessionId);
                    break;
                case "delete":
                    submissionAction = new DeleteAction(message.SessionId);
                    break;
                default:
                    submissionAction = new SubmitAction(message.SessionId);
                    break;
            }

            // Where is lazy, so null fields are dropped only when the domain handler enumerates
            // the collection.
            return new New_Business.Commands.Pages.DFA.ProcessCommand(
                message.PageId,
                fieldCollection.Where(r => r != null),
                submissionAction);
            
        }
    }
}
