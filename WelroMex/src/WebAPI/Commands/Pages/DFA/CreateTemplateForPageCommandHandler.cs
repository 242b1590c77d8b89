/*
 * Part of the partial handler that answers CreateTemplateForPageCommand with a PageTemplateModel.
 * The constructor keeps the injected mediator in a field that other members of the partial class
 * can use.
 */
using PriraTor.WebApps.Core.Metadata;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Notifications.Pages.DFA;
using WelroMex.New_Business.Notifications.Pages.DFA.Template;
using WelroMex.New_Business.Types.Form.Template;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public partial class CreateTemplateForPageCommandHandler
    : IRequestHandler<CreateTemplateForPageCommand, PageTemplateModel> {

    IMediator _mediator;

    public CreateTemplateForPageCommandHandler(MetadataXmlSerializerProxy.Factory metadataFactory, IMediator mediator) { _mediator = mediator; }
  }
}
