/*
 * Passes an API-level delete request on as a domain command through the mediator. The page and
 * template ids are copied unchanged, so validation and deletion happen in whichever handler
 * MediatR resolves for that command. Exceptions from it propagate to the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Notifications.Pages.DFA;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Page;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class DeleteTemplateForDfaPageCommandHandler : AsyncRequestHandler<DeleteTemplateForDfaPageCommand> {
    readonly IMediator _mediator;
    readonly ILogger _logger;

    public DeleteTemplateForDfaPageCommandHandler(IMediator mediator, ILogger logger) {
      _mediator = mediator;
      _logger = logger;
    }

    protected override async Task Handle(DeleteTemplateForDfaPageCommand message, CancellationToken cancellationToken) {
      _logger.Debug("Wrapping API request into domain request");
      // This is the two-argument DeleteTemplateCommand from the New_Business commands namespace,
      // not the single-id command in Account.Templates.
      var command = new DeleteTemplateCommand(message.PageId, message.TemplateId);
      await _mediator.Send(command, cancellationToken);
    }
  }
}
