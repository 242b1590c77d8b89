/*
 * Processes a DFA form action. Handle finds the page once and stores it in the shared
 * IProcessCommandContext, then ProcessForm dispatches on the action's type. Submits and saves
 * become SubmitFormCommand and SaveFormCommand sent through the mediator, and deletes go to
 * DeleteForm. Each result type wraps what comes back for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Commands.Templates;
using WelroMex.New_Business.Contexts.Pages.DFA;
using WelroMex.New_Business.Forms.Fields;
using WelroMex.New_Business.Helpers.Path;
using WelroMex.New_Business.Pages.DFA.Commands;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Page;
using WelroMex.New_Business.Types.File.Directory;
using MediatR;
using Serilog;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public partial class ProcessCommandHandler : IRequestHandler<ProcessCommand,ProcessResult>
    {
        private readonly IPageService _pageService;
        private readonly IProcessCommandContext _context;
        private readonly IMediator _mediator;
        private readonly ILogger _logger;
        private System.Security.Principal.IPrincipal _user;

        public ProcessCommandHandler(IPageService pageService, IProcessCommandContext context, IMediator mediator, ILogger logger, System.Security.Principal.IPrincipal user)
        {
            _pageService = pageService;
            _context = context;
            _mediator = mediator;
            _logger = logger;
            _user = user;
        }

        public async Task<ProcessResult> Handle(ProcessCommand message, CancellationToken ct)
        {
            // A page already in the context wins, and PageId is not looked up. Otherwise a failed
            // lookup throws AppPageNotFoundException before the assignment, so the context stays
            // empty. Two pages with the same UrlName make SingleOrDefault throw.
            var pageInformation = _context.Page ??
                                  (_context.Page = _pageService.GetPages().SingleOrDefault(p => p.UrlName == message.PageId) as IDFAPage
                                                  ?? throw new AppPageNotFoundException(message.PageId));

            return await ProcessForm(message, pageInformation, ct);
        }

        private async Task<ProcessResult> ProcessForm(ProcessCommand message, IDFAPage page, CancellationToken ct)
        {
            // Type patterns are tried in order and the first match wins; any other action type
            // throws ArgumentOutOfRangeException.
            switch (message.Action)
            {
                case SubmitAction submit:
                    return await SubmitForm(submit, message.FieldResults, page, ct);
                case SaveAction save:
                    return await SaveForm(save, message.FieldResults, page, ct);
                case DeleteAction delete:
                    return await DeleteForm(page,delete.SessionId, ct);
                default:
                    throw new ArgumentOutOfRangeException("Action");
            }
        }

        private async Task<SaveResult> SaveForm(SaveAction action, IEnumerable<IFieldResult> metadata, IDFAPage page, CancellationToken ct)
        {
            _logger.Information("Invoking save command for {PageName}:{SessionId}",page.PageName,action.SessionId);
            var command = new SaveFormCommand(metadata, action, page);
            var response = await _mediator.Send(command, ct);
            // Success is set to true whenever Send returns, since failures arrive as exceptions.
            // Expiry is fixed at DateTime.MaxValue.
            return new SaveResult
            {
                Success = true,
                ReferenceToken = response.Reference,
                Expiry = DateTime.MaxValue
            };
        }

        private async Task<SubmitResult> SubmitForm(SubmitAction action, IEnumerable<IFieldResult> metadata, IDFAPage page, CancellationToken ct)
        {
            _logger.Information("Invoking submit command for {PageName}:{SessionId}",page.PageName,action.SessionId);
            var command = new SubmitFormCommand(action, metadata, page);
            var response = await _mediator.Send(command, ct);
            // Artifacts is left unset here, so callers get null for it.
            return new SubmitResult
            {
                Success = true,
                ReferenceToken = response.ReferenceToken
            };
        }
    }

    /// <summary>
    /// These result types are internal; callers receive them typed as ProcessResult.
    /// </summary>
    internal class SubmitResult : ProcessResult
    {
        public string ReferenceToken { get; internal set; }
        public IProcessArtifact[] Artifacts { get; internal set; }
    }

    internal class SaveResult : ProcessResult
    {
        public string ReferenceToken { get; internal set; }
        public DateTime Expiry { get; internal set; }
    }

    internal class TemplateSavedResult : ProcessResult
    {
        public string TempalteId { get; internal set; }
    }

    internal class DeleteResult : ProcessResult
    {
    }

    /// <summary>
    /// Minimal IFileInfo carrying only a file name.
    /// </summary>
    internal class BasicFileInfo : IFileInfo
    {
        public string FileName { get; internal set; }
    }
}
