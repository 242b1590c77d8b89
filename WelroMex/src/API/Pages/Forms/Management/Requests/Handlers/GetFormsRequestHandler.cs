/*
 * Lists forms for a page after checking that the caller may create forms there, then adds
 * summaries of the campaigns those forms belong to. Handle maps the request to a forms query with
 * one static AutoMapper configuration and sends it through the mediator. It then collects the
 * distinct campaign ids from the returned forms, fetches those campaigns in a second query, and
 * maps both results into one response. The permission check runs before either query.
 */
using AutoMapper;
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
    public class GetFormsRequestHandler
        : ApiRequestHandler<GetFormsRequest, GetFormsResponse>
    {
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly IMediator _mediator;
        /// <summary>
        /// Built once for the type and shared by every instance; a configuration error would
        /// surface as a type-initialization exception the first time the type is used.
        /// </summary>
        private static readonly IMapper _mapper = createMapper();

        public GetFormsRequestHandler(IPermissionsService authz, IPrincipal user, IMediator mediator)
        {
            _authz = authz;
            _user = user;
            _mediator = mediator;
        }

        private static IMapper createMapper()
        {
            var configuration = new MapperConfiguration(expression =>
            {
                expression.CreateMap<API.Pages.Forms.Management.Models.FormStatus, PriraTor.WebApps.Forms.Queries.FormStatus>();
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.FormStatus, API.Pages.Forms.Management.Models.FormStatus>();
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.Form, API.Pages.Forms.Management.Models.Form>();
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.Contact, API.Pages.Forms.Management.Models.Contact>();
                // The query model's Comments is copied into Comment because the names differ and
                // AutoMapper otherwise matches by name.
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.Rejection, API.Pages.Forms.Management.Models.Rejection>().ForMember(r => r.Comment, o => o.MapFrom(s => s.Comments));
                expression.CreateMap<PriraTor.WebApps.Forms.Queries.FormsQueryResult, API.Pages.Forms.Management.Models.GetFormsResponse>();
                // ConstructUsing creates the query from the request's PageId. AfterMap then copies
                // the nested Query parameters onto that same object, so the filters and paging
                // come from FormQueryParameters.
                expression.CreateMap<GetFormsRequest, PriraTor.WebApps.Forms.Queries.FormsQuery>()
                    .AfterMap((request, query, ctx) =>
                    {
                        ctx.Mapper.Map(request.Query, query);
                    })
                    .ConstructUsing((request) => new PriraTor.WebApps.Forms.Queries.FormsQuery(request.PageId));

                expression.CreateMap<PriraTor.WebApps.Forms.Queries.ICampaignSummary, API.Pages.Forms.Management.Models.CampaignSummary>();
                // The AfterMap above needs this map to copy the parameters by matching property
                // names.
                expression.CreateMap<API.Pages.Forms.Management.Models.FormQueryParameters, PriraTor.WebApps.Forms.Queries.FormsQuery>();
            });
            return configuration.CreateMapper();
        }

        public override async Task<GetFormsResponse> Handle(GetFormsRequest request, CancellationToken cancellationToken)
        {
            guard(request.PageId);

            var formsQueryResponse = await getForms(request, cancellationToken);

            // Forms without a campaign are skipped and repeated ids collapse, so ten forms spread
            // over two campaigns lead to a query for two ids.
            var campaigns = await getCampaigns(formsQueryResponse.Forms
                .Select((f) => f.CampaignId)
                .Where((guid) => guid.HasValue)
                .Distinct()
                .Select((guid) => guid.Value), cancellationToken);

            var response = _mapper.Map<API.Pages.Forms.Management.Models.GetFormsResponse>(formsQueryResponse);
            // Assigned after the forms result is mapped, so the campaign array always comes from
            // the second query.
            response.Campaigns = _mapper.Map<API.Pages.Forms.Management.Models.CampaignSummary[]>(campaigns);

            return response;
        }

        private async Task<PriraTor.WebApps.Forms.Queries.ICampaignSummary[]> getCampaigns(System.Collections.Generic.IEnumerable<Guid> distinct, CancellationToken cancellationToken)
        {
            return await _mediator.Send(new PriraTor.WebApps.Forms.Queries.CampaignsByIdQuery(distinct), cancellationToken);
        }

        private async Task<FormsQueryResult> getForms(GetFormsRequest request, CancellationToken cancellationToken)
        {
            return await _mediator.Send(_mapper.Map<FormsQuery>(request), cancellationToken);
        }

        /// <summary>
        /// Checks the injected principal against the Create operation on the page's forms resource;
        /// on denial it calls Forbidden from the base handler.
        /// </summary>
        private void guard(string pageId)
        {
            if (_authz.Authorize(
                _user,
                FormsResource.ForPage(pageId),
                FormsOperations.Create))
            {
                return;
            }

            Forbidden();
        }
    }
}
