/*
 * Builds a page's form summary: overall counts of active, pending and approved forms plus a
 * summary for each campaign on the page. Handle looks up the page and checks that the request's
 * user may view its overview. It then starts the overall-count query and the campaign query
 * through the mediator and blocks until both finish. Finally it copies their values into the
 * response.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Queries;
using MediatR;
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Pages.Forms.Management.Models;

namespace WelroMex.API.Pages.Forms.Management.Requests.Handlers
{
    public class GetSummaryRequestHandler
        : IRequestHandler<GetSummaryRequest, GetSummaryResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IPermissionsService _authz;
        /// <summary>
        /// A static mapper used only to convert campaign status from the query enum to the API
        /// enum.
        /// </summary>
        private static readonly IMapper _mapper = createMapper();

        public GetSummaryRequestHandler(IMediator mediator, IPermissionsService authz, IPageLocator<IFormsPage> pageLocator)
        {
            _mediator = mediator;
            _pageLocator = pageLocator;
            _authz = authz;
        }

        private static IMapper createMapper()
        {
            var configuration = new MapperConfiguration(expression =>
            {
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.CampaignStatus, API.Pages.Forms.Management.Models.CampaignStatus>();
            });
            return configuration.CreateMapper();
        }

        public Task<GetSummaryResponse> Handle(GetSummaryRequest request, CancellationToken cancellationToken)
        {
            var page = _pageLocator.GetPage(request.PageId);

            // An unauthorized user gets UnauthorizedAccessException before either query is
            // started.
            guard(request.User, page);

            // Both queries start before any waiting, so they can run at the same time instead of
            // one after the other.
            var summaryTask = getOverallSummary(request, cancellationToken);
            var campaignSummary = getCampaignSummary(request, cancellationToken);

            // WaitAll blocks the calling thread, and if either query fails it throws an
            // AggregateException that wraps the failures; the method then returns an already
            // completed task.
            Task.WaitAll(summaryTask, campaignSummary);

            var summary = summaryTask.Result;
            var campaigns = campaignSummary.Result;

            // Campaigns is a lazy Select, so each summary is built, and its status mapped, when
            // the response is enumerated rather than here.
            return Task.FromResult(new GetSummaryResponse
            {
                Active = summary.Active,
                Pending = summary.Pending,
                Approved = summary.Approved,
                Campaigns = campaigns.Campaigns.Select((c) => new Models.CampaignSummary
                {
                    Status = _mapper.Map<Models.CampaignStatus>(c.Status),
                    Pending = c.Pending,
                    Expiry = c.Expiry,
                    Active = c.Active,
                    Id = c.Id,
                    Name = c.Name,
                    Approved = c.Approved,
                })
            });
        }

        private Task<ICampaignsForPageQueryResponse> getCampaignSummary(GetSummaryRequest request, CancellationToken cancellationToken)
        {
            return _mediator.Send(new CampaignsForPageQuery(request.PageId), cancellationToken);
        }

        private Task<FormPageSummary> getOverallSummary(GetSummaryRequest request, CancellationToken cancellationToken)
        {
            return _mediator.Send(new FormPageSummaryQuery(request.PageId), cancellationToken);
        }

        /// <summary>
        /// Uses the user carried on the request and the Overview operation, unlike the other
        /// handlers here, which check Create against an injected principal.
        /// </summary>
        private void guard(IPrincipal user, IFormsPage page)
        {
            if (!_authz.Authorize(user, FormsResource.ForPage(page.Id), PriraTor.WebApps.Authorization.Contracts.Pages.Forms.FormsOperations.Overview))
            {
                throw new UnauthorizedAccessException();
            }
        }
    }
}
