/*
 * Creates a quick-link page from an administration model and returns the new page's id. The
 * validator only demands a model. The handler then refuses if any existing page of any kind
 * already carries the model's id, maps the model onto a fresh page object, and hands it to the
 * page service. The helpers return completed tasks, so the whole request runs synchronously
 * despite the async signature.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using WelroMex.API.Administration.Pages.QuickLinks.Models;
using WelroMex.Pages;
using FluentValidation;
using MediatR;
using Serilog;
using QLAPage = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks.QLAPage;

namespace WelroMex.API.Administration.Pages.QuickLinks.Requests
{
    public static class CreateQuickLinkPage
    {
        public class Request : IRequest<string?>
        {
            public QuickLinkPage Page { get; }

            public Request(QuickLinkPage page)
            {
                Page = page;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(m => m.Page).NotNull();
            }
        }

        public class Handler : IRequestHandler<Request, string?>
        {
            private static IMapper createMapper()
            {
                return new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new AdministrationQuickLinkPageProfile());
                }).CreateMapper();
            }

            static readonly IMapper Mapper = createMapper();
            readonly IPageService _pageService;
            /// <summary>
            /// Serilog logger tagged with this handler type as its source context, used by the
            /// guard's messages.
            /// </summary>
            readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<string?> Handle(Request request, CancellationToken cancellationToken)
            {
                // Must run before the page is built, so a duplicate id stops the request before
                // CreatePage is reached.
                await guardExisting(request);
                var page = new QLAPage();
                await updatePage(page, request.Page);

                _pageService.CreatePage(page);

                // Read from the page after mapping and creation, so the caller gets the id the
                // page ends up with.
                return page.Id;
            }

            Task updatePage(QLAPage page, QuickLinkPage model)
            {
                Mapper.Map(model, page);
                return Task.CompletedTask;
            }

            Task guardExisting(Request request)
            {
                _logger.Debug("Checking for existing page id: {id}", request.Page.Id);
                // Compares against every page the service returns, not just quick-link pages, so a
                // clash with a page of any kind throws.
                var existing = _pageService.GetPages().Where(p => p.Id == request.Page.Id);
                if (existing.Any())
                {
                    _logger.Warning("Found existing page with id: {id}", request.Page.Id);
                    throw new InvalidOperationException($"Page with id: {request.Page.Id} already found");
                }

                return Task.CompletedTask;
            }
        }
    }
}
