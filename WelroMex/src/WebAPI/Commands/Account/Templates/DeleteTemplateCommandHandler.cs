/*
 * Deletes a template owned by the caller. The template has no page recorded in the command, so the
 * handler searches every DFA page for it. The first page whose store holds the id decides the
 * result: delete if owned, error if not.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Forms.Templates;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  public class DeleteTemplateCommandHandler : AsyncRequestHandler<DeleteTemplateCommand> {
    readonly IPrincipal _user;
    readonly ITemplateService _templates;
    readonly IPageService _pageService;

    public DeleteTemplateCommandHandler(IPrincipal user, ITemplateService templates, IPageService pageService) {
      _user = user;
      _templates = templates;
      _pageService = pageService;
    }

    protected override async Task Handle(DeleteTemplateCommand message, CancellationToken cancellationToken) {
      // Text that is not a GUID can match no template, so it gets the same not-found error as a
      // missing one.
      if (!Guid.TryParse(message.TemplateId, out var templateId))
        throw new TemplateNotFoundException(message.TemplateId);

      foreach (var page in _pageService.GetPages().OfType<IDFAPage>()) {
        var template = await _templates.Get(page.UrlName, templateId, cancellationToken);
        if (template == null) continue;
        // Ownership is checked by comparing the template's User with the identity name; a mismatch
        // stops the search instead of moving to later pages.
        if (template.User != _user.Identity.Name) throw new System.Security.SecurityException();

        await _templates.Delete(page.UrlName, templateId, cancellationToken);
        return;
      }

      // Reached only when no DFA page holds the id, including when there are no DFA pages.
      throw new TemplateNotFoundException(message.TemplateId);
    }
  }

  public class TemplateNotFoundException : Exception {
    public string TemplateId { get; }

    public TemplateNotFoundException(string templateId) {
      TemplateId = templateId;
    }
  }
}
