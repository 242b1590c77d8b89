/*
 * Returns the caller's templates for a DFA page, wrapped in an ApiResponseBase. The handler
 * resolves the page by Id, then runs three checks in order. A missing page, a page that is not an
 * IDFAPage, and a user without access each throw an ApiException whose Error is the matching
 * AppPage error type. Each failure is logged before the throw. When all checks pass, the DFA
 * service's templates are filtered to those whose User equals the identity name. They are mapped
 * to PageTemplateModel with a mapper built per instance. The result goes into response.Model and
 * returns as a completed task.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Exceptions;
using WelroMex.New_Business.Services.Page;
using WelroMex.New_Business.Types.Form.Template;
using WelroMex.WebAPI.Commands.Shared;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class GetTemplatesForDfaPageQueryHandler
    : IRequestHandler<GetTemplatesForDfaPageQuery, ApiResponseBase<PageTemplateModel[]>> {
    readonly Interfaces.Services.IPageService _pageService;
    readonly IPrincipal _user;
    readonly IMapper _mapper;
    readonly IDFAService _dfaService;
    readonly ILogger _logger;

    public GetTemplatesForDfaPageQueryHandler(Interfaces.Services.IPageService pageService, IPrincipal user, IDFAService dfaService, ILogger logger) {
      _pageService = pageService;
      _user = user;
      _dfaService = dfaService;
      _logger = logger;
      _mapper = new MapperConfiguration(
          a => {
            a.CreateMap<FormTemplate, PageTemplateModel>();
          })
        .CreateMapper();
    }

    public Task<ApiResponseBase<PageTemplateModel[]>> Handle(GetTemplatesForDfaPageQuery message, CancellationToken ct) {
      var response = new ApiResponseBase<PageTemplateModel[]>();

      _logger.Verbose("Querying page store for page.");
      // SingleOrDefault throws if two pages share the same Id, rather than picking one.
      var page = _pageService.GetPages().SingleOrDefault(p => p.Id == message.PageId);

      if (page == null) {
        var ex = new ApiException(new AppPageNotFound(message.PageId));
        _logger.Information(ex, "Page not found. Wrapping in API Exception");
        throw ex;
      }

      if (!(page is IDFAPage dfaPage)) {
        var ex = new ApiException(new AppPageNotCorrectType(page, "DFA"));
        // A page of the wrong type is logged as an Error, while a missing page and denied access
        // are logged at Information level.
        _logger.Error(ex, "Page not matched to expected type");
        throw ex;
      }

      if (!dfaPage.UserCanAccess(_user)) {
        var ex = new ApiException(new AppPageUnauthorized(page, _user));
        _logger.Information(ex, "User permissions denied for page");
        throw ex;
      }

      _logger.Debug("Collecting templates for page");
      // Templates owned by other users are silently dropped, so a page with none of the caller's
      // templates yields an empty array, not an error.
      var templates = _dfaService.GetTemplates(dfaPage)
        .Where(t => t.User == _user.Identity.Name);


      _logger.Debug("Mapping templates to model");
      response.Model = _mapper.Map<PageTemplateModel[]>(templates);

      return Task.FromResult(response);
    }
  }
}
