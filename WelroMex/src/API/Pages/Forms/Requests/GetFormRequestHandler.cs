/*
 * Loads one form by id through the mediator and refuses with 404 when it is missing, or with 403
 * when the current user lacks the forms permission on its page. If the form is linked to a
 * campaign, it then fetches that campaign. The form and the campaign are converted to management
 * models by one static AutoMapper instance, which is built once for the type and shared by all
 * handler instances.
 */
using System;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Queries;
using MediatR;
using System.Linq;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetFormRequestHandler : IRequestHandler<GetFormRequest, GetFormResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        /// <summary>
        /// Built once, on first use of the type, instead of rebuilding the configuration on every
        /// request.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();

        public GetFormRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
        }
        
        public async Task<GetFormResponse> Handle(GetFormRequest request, CancellationToken cancellationToken)
        {
            var formQueryResult = await _mediator.Send(new FormQuery(request.FormId), cancellationToken);

            var form = formQueryResult.Form;
            
            // Must run before the campaign lookup and the mapping, because both read properties of
            // form.
            guard(form);
            
            ICampaignSummary campaign = null;
            
            // Only a form with a campaign triggers the second query. FirstOrDefault leaves
            // campaign null when nothing matches, and AutoMapper maps a null source to a null
            // Campaign by default.
            if (form.CampaignId.HasValue)
            {
                campaign = (await _mediator.Send(new CampaignsByIdQuery(form.CampaignId.Value), cancellationToken))
                    .FirstOrDefault();
            }

            return new GetFormResponse
            {
                Form = Mapper.Map<Management.Models.Form>(form),
                Campaign = Mapper.Map<Management.Models.CampaignSummary>(campaign)
            };
        }
        
        private void guard(Form form)
        {
            if (form == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // Reading a form requires the create operation on the forms resource of the form's own
            // page.
            if (!_authz.Authorize(_user, FormsResource.ForPage(form.PageId) ,"http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(expression =>
            {
                expression.CreateMap<FormStatus, FormStatus>();
                expression.CreateMap<FormStatus, FormStatus>();
                expression.CreateMap<Form, Management.Models.Form>();
                expression.CreateMap<Contact, Management.Models.Contact>();
                // Rejection.Comments feeds the differently named Comment member; the other members
                // map by matching names.
                expression.CreateMap<Rejection, Management.Models.Rejection>().ForMember(r => r.Comment, o => o.MapFrom(s => s.Comments));
                expression.CreateMap<FormsQueryResult, Management.Models.GetFormsResponse>();
                
                // ConstructUsing creates the query from PageId, and AfterMap then lays the nested
                // Query object onto that same instance using the mapper's other registrations.
                expression.CreateMap<Management.Requests.GetFormsRequest, FormsQuery>()
                    .AfterMap((request, query, ctx) =>
                    {
                        ctx.Mapper.Map(request.Query, query);
                    })
                    .ConstructUsing(request => new FormsQuery(request.PageId));

                expression.CreateMap<ICampaignSummary, Management.Models.CampaignSummary>();

                expression.CreateMap<Management.Models.FormQueryParameters, FormsQuery>();
            }).CreateMapper();
        }
    }

    public class GetFormResponse
    {
        public Management.Models.Form Form { get; set; }
        public Management.Models.CampaignSummary Campaign { get; set; }
    }
}
