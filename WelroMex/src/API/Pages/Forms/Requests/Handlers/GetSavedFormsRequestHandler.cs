/*
 * Lists a signed-in user's incomplete (saved) forms for a page. An unauthenticated user gets an
 * empty array at once. Otherwise a forms query filtered by page, the user's id and the incomplete
 * status is sent through the mediator, and the returned forms are mapped to summaries. The mapper
 * also knows how to turn NodaTime instants into DateTimeOffset values and app pages into page
 * summaries, for members nested in the form summaries.
 */
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Forms.Sessions;
using MediatR;
using NodaTime;
using Serilog;
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.API.Pages.Forms.Models;
using WelroMex.API.Pages.Models;
using PriraTor.WebApps.Forms.Submissions.Queries;
using PriraTor.WebApps.Forms.Queries;
using Microsoft.AspNet.Identity;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class GetSavedFormsRequestHandler : IRequestHandler<GetSavedFormsRequest, FormSummary[]>
    {
        /// <summary>
        /// Static, so the mapping configuration is built once and shared by every handler instance.
        /// </summary>
        private static readonly IMapper _mapper = createMapper();

        private readonly ISessionService _sessionService;
        private readonly IPermissionsService _authz;
        private readonly IMediator _mediator;
        private readonly IPrincipal _user;
        private readonly ILogger _logger = Log.ForContext<GetSavedFormsRequestHandler>();

        public GetSavedFormsRequestHandler(
            ISessionService sessionService,
            IPermissionsService authz,
            IMediator mediator,
            IPrincipal user)
        {
            _sessionService = sessionService;
            _authz = authz;
            _mediator = mediator;
            _user = user;
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(c =>
            {
                // ToDateTimeOffset yields a value with a zero (UTC) offset, so timestamps reach
                // the summaries in UTC.
                c.CreateMap<Instant, DateTimeOffset>().ConvertUsing(instant => instant.ToDateTimeOffset());
                c.CreateMap<IAppPage, PageSummary>();
                c.CreateMap<IForm, FormSummary>();
            }).CreateMapper();
        }

        public async Task<FormSummary[]> Handle(GetSavedFormsRequest message, CancellationToken cancellationToken)
        {
            // An anonymous user has no saved forms: forms are theirs by user name.
            if (!_user.Identity.IsAuthenticated)
                return Array.Empty<FormSummary>();

            // Username is filled from GetUserId, the identity's user id, so the filter matches on
            // that id.
            var saved = await _mediator.Send(new FormsQuery(message.PageId)
            {
                Username = _user.Identity.GetUserId(),
                Status = new[] { FormStatus.IncompleteForm },
                Limit = int.MaxValue
            }, cancellationToken);

            // Only the Forms collection of the query result is mapped; any other data on the
            // result is dropped.
            return _mapper.Map<IForm[], FormSummary[]>(saved.Forms);
        }
    }
}
