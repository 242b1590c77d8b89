/*
 * Answers a parameterless MediatR request with the configured pages of DFA type. The handler
 * filters the page service's list by PageType, casts each match to DFAPage, warns when a cast
 * fails and returns only the successful casts.
 */
using System.Collections.Generic;
using System.Linq;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Types;
using MediatR;
using Serilog;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class ListCommand : IRequest<IListResult>
    {
    }
    public class ListCommandHandler : IRequestHandler<ListCommand, IListResult>
    {
        private readonly ILogger _logger;
        private readonly IPageService _pageService;

        /// <summary>
        /// .ctor
        /// </summary>
        public ListCommandHandler(ILogger logger, IPageService pageService)
        {
            _logger = logger;
            _pageService = pageService;
        }

        public IListResult Handle(ListCommand message)
        {
            _logger.Debug("Handling core DFA List command");

            _logger.Debug("Getting list of pages.");
            var pages = _pageService.GetPages()
                .Where(p => p.PageType == PageType.DFA)
                .Select(page => page as DFAPage)
                .ToArray();

            // A page marked DFA but of another class casts to null. It is logged here and dropped
            // below, so it never reaches callers.
            if (pages.Any(page => page == null))
            {
                _logger.Warning("Some pages are not DFA page");
            }

            return new ListResult
            {
                Pages = pages.Where(page => page != null).ToArray()
            };
        }

        /// <summary>
        /// Private, so callers only see the IListResult interface.
        /// </summary>
        private class ListResult : IListResult
        {
            public IEnumerable<DFAPage> Pages { get; internal set; }
        }
    }
}
