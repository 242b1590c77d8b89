/*
 * Command naming one template, by id text, to delete.
 */
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  public class DeleteTemplateCommand : IRequest {
    public string TemplateId { get; }

    public DeleteTemplateCommand(string templateId) {
      TemplateId = templateId;
    }
  }
}
