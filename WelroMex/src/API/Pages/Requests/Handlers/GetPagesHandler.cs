/*
 * Answers a GetPages request by taking all pages from the page service, keeping those the current
 * user may see, and mapping the rest to summaries. The AutoMapper configuration is built once per
 * handler instance in the constructor. Only RIAPage instances are permission-checked; every other
 * page type passes the filter.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.API.Pages.Models;
using WelroMex.Pages;
using Humanizer;
using MediatR;

namespace WelroMex.API.Pages.Requests.Handlers
{
	class GetPagesHandler : IRequestHandler<GetPages, PageSummary[]>
	{
		private readonly IPageService _pageService;
		private readonly IPermissionsService _permissions;
		private readonly IMapper _mapper;


		public GetPagesHandler(IPageService pageService, IPermissionsService permissions)
		{
			_pageService = pageService;
			_permissions = permissions;
			_mapper = new MapperConfiguration(cfg =>
			{
				// Type is the page's PageType humanized and then upper-cased.
				cfg.CreateMap<IAppPage, PageSummary>()
					.ForMember(model => model.Id, map => map.MapFrom(page => page.Id))
					.ForMember(model => model.Name, map => map.MapFrom(page => page.Name))
					.ForMember(model=>model.Type, map=>map.MapFrom(page=>page.PageType.Humanize(LetterCasing.AllCaps)));
			}).CreateMapper();
		}

		public Task<PageSummary[]> Handle(GetPages message, CancellationToken cancellationToken)
		{
			return Task.FromResult(
				_mapper.Map<PageSummary[]>(
						_pageService.GetPages()
							.Where(page => CanAccess(page))
							.ToList()).ToArray());
		}

		private bool CanAccess(IAppPage page)
		{
			// Non-RIA pages return true before the permissions service is called. RIA pages need
			// the view operation on the page's indexing resource for the user on the current HTTP
			// context, so this needs a live HttpContext.
			return !(page is RIAPage) || _permissions.Authorize(System.Web.HttpContext.Current.User, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#view");
		}
	}
}
