/*
 * Command to create a template on the page with the given id. It is answered with the new
 * PageTemplateModel and carries the caller's CreateTemplateRequestModel unchanged.
 */
using WelroMex.WebAPI.Models.Account.Templates;
using WelroMex.WebAPI.Models.Pages.DFA;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class CreateTemplateForPageCommand : IRequest<PageTemplateModel> {
    public string PageId { get; }
    public CreateTemplateRequestModel Request { get; }

    public CreateTemplateForPageCommand(string pageId, CreateTemplateRequestModel request) {
      PageId = pageId;
      Request = request;
    }
  }
}
