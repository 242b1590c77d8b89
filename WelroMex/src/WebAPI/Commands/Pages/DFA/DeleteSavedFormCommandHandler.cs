/*
 * Deletes one of the caller's saved DFA forms from disk. Three steps run in order, and each can
 * throw before anything is removed. GetPage finds the page by Id, requires it to be an IDFAPage
 * and checks access. GetForm finds the session among that page's sessions and checks that the
 * caller owns it. DeleteForm removes the session's directory recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Helpers.Path;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Page;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class DeleteSavedFormCommandHandler : AsyncRequestHandler<DeleteSavedFormCommand> {
    readonly IDFAService _dfaService;
    readonly Interfaces.Services.IPageService _pageService;
    readonly IPrincipal _user;
    readonly System.IO.Abstractions.IFileSystem _filesystem;
    readonly IPathResolverHelper _pathHelper;

    public DeleteSavedFormCommandHandler(
      IDFAService dfaService,
      Interfaces.Services.IPageService pageService,
      IPrincipal user,
      System.IO.Abstractions.IFileSystem filesystem,
      IPathResolverHelper pathHelper
    ) {
      _dfaService = dfaService;
      _pageService = pageService;
      _user = user;
      _filesystem = filesystem;
      _pathHelper = pathHelper;
    }

    protected override Task Handle(DeleteSavedFormCommand message, CancellationToken cancellationToken) {
      var page = GetPage(message.PageId);
      var form = GetForm(message.SavedId, page);
      DeleteForm(page, form);
      return Unit.Task;
    }

    void DeleteForm(IDFAPage page, DFASession form) {
      // The form id is used as the search pattern under the resolved session directory; Single
      // throws unless exactly one directory matches, so nothing is deleted when there are zero or
      // several.
      var directory = _filesystem.Directory.GetDirectories(_pathHelper.Resolve(page.SessionDirectory), form.Id).Single();
      _filesystem.Directory.Delete(directory, true);
    }

    DFASession GetForm(string formId, IDFAPage page) {
      var session = _dfaService.GetSessions(page).FirstOrDefault(s => s.Id == formId);
      if (session == null) throw new KeyNotFoundException();
      // Ownership is a plain comparison of the session's Username with the identity name.
      if (session.Username != _user.Identity.Name) throw new UnauthorizedAccessException();
      return session;
    }

    IDFAPage GetPage(string pageId) {
      var page = _pageService.GetPages().FirstOrDefault(p => p.Id == pageId);
      if (page == null) throw new AppPageNotFoundException(pageId);
      // A page that exists but is not an IDFAPage is reported as incompatible, separately from a
      // missing page.
      if (!(page is IDFAPage dfaPage)) throw new IncompatablePageException(page.Id, "DFA");
      if (!dfaPage.UserCanAccess(_user)) throw new UnauthorizedAccessException();
      return dfaPage;
    }
  }
}
