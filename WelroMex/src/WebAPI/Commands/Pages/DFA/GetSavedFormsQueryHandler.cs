/*
 * Lists the caller's saved forms on a DFA page. The handler finds the page by Id, checks that it
 * is an IDFAPage and that the user may access it. It then keeps only the sessions whose Username
 * equals the identity name and maps them to SavedFormModel. Each handler instance builds its own
 * AutoMapper configuration in the constructor.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Models.DFA;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Page;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class GetSavedFormsQueryHandler : IRequestHandler<GetSavedFormsQuery, SavedFormModel[]> {
    readonly IDFAService _dfaService;
    readonly IPrincipal _user;
    readonly IMapper _mapper;
    readonly Interfaces.Services.IPageService _pageService;

    public GetSavedFormsQueryHandler(IDFAService dfaService, IPrincipal user, Interfaces.Services.IPageService pageService) {
      _dfaService = dfaService;
      _user = user;
      _pageService = pageService;
      _mapper = new MapperConfiguration(cfg => { cfg.CreateMap<DFASession, SavedFormModel>(); }).CreateMapper();
    }

    public Task<SavedFormModel[]> Handle(GetSavedFormsQuery message, CancellationToken cancellationToken) {
      var page = GetPage(message.PageId);
      // The filter is lazy; it runs when the mapper enumerates it, and no matching sessions gives
      // an empty array.
      var forms = _dfaService.GetSessions(page)
        .Where(session => session.Username == _user.Identity.Name);

      return Task.FromResult(_mapper.Map<SavedFormModel[]>(forms));
    }

    IDFAPage GetPage(string pageId) {
      var page = _pageService.GetPages().FirstOrDefault(p => p.Id == pageId);
      if (page == null) throw new AppPageNotFoundException(pageId);
      // Unlike the delete handler, a non-DFA page raises AppPageIncompatibleException without the
      // page id.
      if (!(page is IDFAPage dfaPage)) throw new AppPageIncompatibleException();
      if (!page.UserCanAccess(_user)) throw new UnauthorizedAccessException();
      return dfaPage;
    }
  }
}
