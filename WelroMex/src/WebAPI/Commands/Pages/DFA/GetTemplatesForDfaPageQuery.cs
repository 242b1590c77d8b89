/*
 * Request for the caller's templates on one page. The answer is an ApiResponseBase whose Model
 * holds PageTemplateModel items.
 */
using WelroMex.WebAPI.Commands.Shared;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class GetTemplatesForDfaPageQuery : IRequest<ApiResponseBase<PageTemplateModel[]>> {
    public string PageId { get; }

    public GetTemplatesForDfaPageQuery(string pageId) {
      PageId = pageId;
    }
  }
}
