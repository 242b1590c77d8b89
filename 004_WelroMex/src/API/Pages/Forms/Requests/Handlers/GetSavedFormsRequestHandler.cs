using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Forms.Sessions;
using MediatR;
using NodaTime;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.API.Pages.Forms.Models;
using WelroMex.API.Pages.Models;
using PriraTor.WebApps.Forms.Submissions.Queries;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class GetSavedFormsRequestHandler : IRequestHandler<GetSavedFormsRequest, FormSummary[]>
    {
        private static readonly IMapper _mapper = createMapper();

        private readonly ISessionService _sessionService;
        private readonly IPermissionsService _authz;
        private readonly ILogger _logger = Log.ForContext<GetSavedFormsRequestHandler>();

        public GetSavedFormsRequestHandler(
            ISessionService sessionService,
            IPermissionsService authz)
        {
            _sessionService = sessionService;
            _authz = authz;
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(c =>
            {
                c.CreateMap<Instant, DateTimeOffset>().ConvertUsing(instant => instant.ToDateTimeOffset());
                c.CreateMap<IAppPage, PageSummary>();
                c.CreateMap<IForm, FormSummary>();
            }).CreateMapper();
        }

        public async Task<FormSummary[]> Handle(GetSavedFormsRequest message, CancellationToken cancellationToken)
        {
            return Array.Empty<FormSummary>();
        }
    }
}
