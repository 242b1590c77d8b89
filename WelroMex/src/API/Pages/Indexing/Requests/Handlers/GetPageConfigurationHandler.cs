/*
 * Answers a MediatR request for an indexing page's configuration. Handle first calls guard, which
 * requires that the user passes a view authorization check and that the page exists; otherwise it
 * throws InvalidOperationException. The page is then mapped into an IndexingPageConfiguration by
 * an AutoMapper instance that is built once per handler, and nested maps produce the capture
 * settings and field configurations. setPermissions then records which of three further operations
 * the user may perform. Finally the scan profile list is cut to at most one entry, falling back to
 * the default profile when none is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages;
using WelroMex.Administration.ScanProfiles;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetPageConfigurationHandler :
        IRequestHandler<GetPageConfigurationRequest, IndexingPageConfiguration>
    {
        private readonly IPermissionsService _authz;
        private readonly IPageManagementService _pageService;
        private readonly IMapper _mapper;
        private readonly IFieldConfigurationFactory _configurationFactory;
        private readonly IScanProfileService _scanProfileService;

        public GetPageConfigurationHandler(IPermissionsService authz, IPageManagementService pageService, IFieldConfigurationFactory configurationFactory, IScanProfileService scanProfileService)
        {
            _authz = authz;
            _pageService = pageService;
            _configurationFactory = configurationFactory;
            _scanProfileService = scanProfileService;
            // The Field map's lambda reads _configurationFactory each time a field is mapped, so
            // the mapper stays bound to this instance's factory.
            _mapper = createMapper();
        }

        private IMapper createMapper()
        {
            var cfg = new MapperConfiguration(expression =>
            {
                // Capture is mapped from the whole page, so the
                // IIndexingPage-to-CaptureConfiguration map below builds it.
                expression.CreateMap<IIndexingPage, IndexingPageConfiguration>()
                    .ForMember(
                        configuration => configuration.Capture,
                        configurationExpression => configurationExpression.MapFrom(page => page))
                    .ForMember(
                        configuration => configuration.Fields,
                        configurationExpression =>
                            configurationExpression.MapFrom(page => page.Fields));

                // Handle later overwrites the ScanProfiles mapped here, and the ICaptureField map
                // turns the Fields into strings.
                expression.CreateMap<IIndexingPage, CaptureConfiguration>()
                    .ForMember(
                        capture => capture.Fields,
                        configurationExpression =>
                            configurationExpression.MapFrom(page => page.Capture.Fields))
                    .ForMember(configuration => configuration.ScanProfiles,
                        configurationExpression =>
                            configurationExpression.MapFrom(page => page.ScanProfiles));

                // A capture field is reduced to just its Id.
                expression.CreateMap<ICaptureField, string>()
                    .ConstructUsing(field => field.Id);

                // Field configurations come from the factory rather than from member-wise copying.
                expression.CreateMap<PriraTor.WebApps.Administration.Fields.Field, FieldConfigurationBase>()
                    .ConstructUsing(field => _configurationFactory.Create(field));
            });

            return cfg.CreateMapper();
        }

        public async Task<IndexingPageConfiguration> Handle(GetPageConfigurationRequest request, CancellationToken cancellationToken)
        {
            var page = guard(request.PageId, request.User);
            var model = _mapper.Map<IndexingPageConfiguration>(page);

            // Only adds to model.Permissions, so mapping must leave that collection non-null.
            setPermissions(model, request.User);

            // Replaces the mapped profile list with at most one Guid, which may be the default
            // profile.
            model.Capture.ScanProfiles = getScanProfiles(page.ScanProfiles).ToArray();

            return model;
        }

        /// <summary>
        /// Each of the three operations is checked separately against the page resource. A passed
        /// check adds its key with true, and a failed one leaves the key absent rather than setting
        /// it to false.
        /// </summary>
        private void setPermissions(IndexingPageConfiguration model, IPrincipal user)
        {
            if (_authz.Authorize(user, IndexingResource.ForPage(model.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#manage"))
            {
                model.Permissions.Add("manage", true);
            }

            if (_authz.Authorize(user, IndexingResource.ForPage(model.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#overview"))
            {
                model.Permissions.Add("overview", true);
            }

            if (_authz.Authorize(user, IndexingResource.ForPage(model.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#search"))
            {
                model.Permissions.Add("search", true);
            }
        }

        /// <summary>
        /// Authorization is checked before the page is loaded. A denied check and a missing page
        /// both throw the same InvalidOperationException with no message, so callers cannot tell
        /// them apart.
        /// </summary>
        private IIndexingPage guard(string pageId, IPrincipal user)
        {
            if (_authz.Authorize(user, IndexingResource.ForPage(pageId), "http://webapps.prirator.com/authorization/operations/indexing/page#view") == false)
            {
                throw new InvalidOperationException();
            }

            var page = _pageService.GetPages().GetPage<IIndexingPage>(pageId);

            if (page == null)
            {
                throw new InvalidOperationException();
            }

            return page;
        }

        /// <summary>
        /// Examples: a null or empty configured list with a default profile gives [defaultId]; an
        /// empty list with no default gives an empty sequence; [a, b] gives [a]. The service's
        /// profiles are fetched even when profiles are configured.
        /// </summary>
        private IEnumerable<Guid> getScanProfiles(IEnumerable<Guid> configuredProfiles)
        {
            var profiles = configuredProfiles?.ToArray() ?? Array.Empty<Guid>();
            var defaultProfile = _scanProfileService.GetScanProfiles()
                .FirstOrDefault(p => p.Default);

            if (!profiles.Any() && defaultProfile != null)
            {
                return new[] {defaultProfile.Id};
            }

            return profiles.Take(1);
        }
    }
}
