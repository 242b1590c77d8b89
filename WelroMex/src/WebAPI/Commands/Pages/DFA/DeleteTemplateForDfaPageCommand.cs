/*
 * Command naming a page and a template on it to delete.
 */
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class DeleteTemplateForDfaPageCommand : IRequest {
    public string PageId { get; }
    public string TemplateId { get; }

    public DeleteTemplateForDfaPageCommand(string pageId, string templateId) {
      PageId = pageId;
      TemplateId = templateId;
    }
  }
}
