/*
 * Lists every configured page as a flat response model for the API. The handler fetches all pages
 * from the page service and converts each through PageModelConverter inside a timer context, so
 * the conversion time is recorded under a named metric. The converter reduces a page to a display
 * type, its name and its URL name as identifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.WebAPI.Models.Page.Shared;
using FluentValidation;
using Humanizer;
using MediatR;
using Metrics;
using Serilog;

namespace WelroMex.WebAPI.Commands.Page
{
    public class GetPagesQuery : IRequest<GetPagesResponseModel>
    {
    }

    public class GetPagesQueryValidator : AbstractValidator<GetPagesQuery>
    {
        public GetPagesQueryValidator(ILogger logger)
        {
            // Declares no rules, so every GetPagesQuery passes validation; constructing the
            // validator only writes a debug log entry.
            logger.Debug("No validator for {0}", typeof(GetPagesQuery));
        }
    }

    public class GetPagesQueryHandler : IRequestHandler<GetPagesQuery, GetPagesResponseModel>
    {
        private readonly IPageService _pageService;
        private readonly IConfigurationProvider _configuration;

        public GetPagesQueryHandler(IPageService pageService)
        {
            _pageService = pageService;
            // The configuration is built once per handler instance and holds the single
            // IAppPage-to-PageModel conversion.
            _configuration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<IAppPage, PageModel>().ConvertUsing(new PageModelConverter());
            } );
        }

        public Task<GetPagesResponseModel> Handle(GetPagesQuery message, CancellationToken cancellationToken)
        {
            var pages = _pageService.GetPages();
            return FromResult(pages);
        }

        private Task<GetPagesResponseModel> FromResult(IEnumerable<IAppPage> pages)
        {
            using (GetPagesQueryTimes.ModelGeneration.NewContext())
            {
                // ToList forces every page to be converted before the timer context is disposed; a
                // lazy Select would run later, outside the measured span.
                return Task.FromResult(new GetPagesResponseModel()
                {
                    Pages = pages.Select(p =>
                    {
                        return _configuration.CreateMapper().Map<IAppPage, PageModel>(p);
                    }).ToList()
                });
            }
        }
    }

    internal static class GetPagesQueryTimes
    {
        public static Metrics.Timer ModelGeneration { get; } = Metric.Context("API.Page.GetPagesQuery")
            .Timer("ModelGeneration", Unit.Requests);
    }

    public class PageModelConverter : ITypeConverter<IAppPage, PageModel>
    {
        public PageModel Convert(IAppPage source, PageModel destination, ResolutionContext context)
        {
            return new PageModel
            {
                Type = source.PageType.Humanize(LetterCasing.AllCaps),
                Name = source.PageName,
                Id = source.UrlName
            };
        }
    }
}
