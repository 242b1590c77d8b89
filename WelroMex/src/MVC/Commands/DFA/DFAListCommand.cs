/*
 * Answers the MVC list request by forwarding it to the business-layer DFA list command, then
 * turning each returned page into a view row with a Generate link. The handler awaits the business
 * response, checks cancellation, and projects the pages through GetPageModel, which builds links
 * with the injected UrlHelper.
 */
using System.Linq;
using MediatR;
using WelroMex.MVC.Models.DFA;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using Serilog;
using Task = System.Threading.Tasks.Task;
using System.Web.Mvc;

namespace WelroMex.MVC.Commands.DFA
{
    public class ListCommand : IRequest<ListModel>
    {
    }

    public class ListCommandHandler : IRequestHandler<ListCommand, ListModel>
    {
        private readonly ILogger _logger;
        private readonly IMediator _mediator;
        private readonly UrlHelper _urlHelper;

        public ListCommandHandler(ILogger logger, IMediator mediator, UrlHelper urlHelper)
        {
            _logger = logger;
            _mediator = mediator;
            _urlHelper = urlHelper;
        }

        public async Task<ListModel> Handle(ListCommand message, CancellationToken ct)
        {
            _logger.Debug("Handling DFA List command");

            var command = new New_Business.Commands.Pages.DFA.ListCommand();

            var response = await _mediator.Send(command, ct);

            // Stops here if the token was cancelled during the send, so no view model is built.
            ct.ThrowIfCancellationRequested();

            _logger.Debug("Generating view model");
            var model = new ListModel
            {
                Pages = response.Pages.Select(GetPageModel)
            };

            _logger.Verbose("Built model {model}", model);

            return model;
        }

        private ListPageModel GetPageModel(DFAPage page)
        {
            return new ListPageModel
            {
                GenerateUrl = _urlHelper.Action("Generate", "DFA", new { pageId = page.UrlName }),
                Name = page.PageName,
                Description = page.Description
            };
        }
    }
    
}
