/*
 * Answers a request for the stored DFA sessions of one page, limited to the sessions of the
 * signed-in user. The handler looks the page up among all pages as an IDFAPage, asks the DFA
 * service for that page's sessions, filters them by user and maps the survivors to a
 * DFASessionModel array for the API.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Services.Page;
using WelroMex.WebAPI.Commands.Account.Templates;
using WelroMex.WebAPI.Controllers.pages;
using MediatR;

namespace WelroMex.WebAPI.Commands.Page.DFA
{
    public class GetSessionsForPageQuery :IRequest<DFASessionModel[]>
    {
        public string PageId { get; }

        public GetSessionsForPageQuery(string pageId)
        {
            PageId = pageId;
        }
    }

    public class GetSessionsForPageQueryHandler : IRequestHandler<GetSessionsForPageQuery, DFASessionModel[]>
    {
        private readonly IPageService _pageService;
        private readonly IDFAService _dfaService;
        private readonly IMapper _mapper;
        private readonly IPrincipal _user;

        public GetSessionsForPageQueryHandler(
            IPageService pageService,
            IDFAService dfaService, 
            IPrincipal user)
        {
            _pageService = pageService;
            _dfaService = dfaService;
            _user = user;
            _mapper = new MapperConfiguration(c =>
            {
                c.CreateMap<IAppPage, WelroMex.WebAPI.Models.Page.Shared.PageModel>().ConvertUsing<PageModelConverter>();
                c.CreateMap<DFASession, DFASessionModel>();
            }).CreateMapper();
        }


        public async Task<DFASessionModel[]> Handle(GetSessionsForPageQuery message, CancellationToken cancellationToken)
        {
            var page = _pageService.GetPages().GetPage<IDFAPage>(message.PageId);
            // Keeps a session only when its Username equals the identity name exactly, by
            // case-sensitive ordinal string comparison, so a session stored for "User1" is dropped
            // for a caller named "user1"; ToArray materializes the filtered list before mapping.
            var dfa = _dfaService.GetSessions(page).Where(s => s.Username == _user.Identity.Name).ToArray();

            return _mapper.Map<DFASessionModel[]>(dfa);
        }
    }

}
