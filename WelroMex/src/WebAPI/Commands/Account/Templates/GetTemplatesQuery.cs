using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  /// <summary>
  /// Takes no arguments, so anything that scopes the result comes from the handler.
  /// </summary>
  public class GetTemplatesQuery : IRequest<PageTemplatesModel[]> { }
}
