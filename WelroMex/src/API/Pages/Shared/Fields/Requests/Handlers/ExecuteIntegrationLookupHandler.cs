/*
 * Answers a request for a connector lookup field's values by running an action on an external
 * integration. Handle locates the field on the page, reads the caller's session and resolves the
 * integration instance. executeLookup then gathers per-user credential overrides, client
 * authorisation and a filter context built from the posted form values, maps the field's settings
 * through that filter and calls the lookup action. The service's values are projected into an
 * IntegrationLookupResponse, and an Unauthorised status becomes an HTTP 401. A missing session
 * does not stop the call: it goes ahead with an empty override set and no client authorisation.
 */
namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using PriraTor.WebApps.Administration.Fields;
  using PriraTor.WebApps.Administration.Fields.Integration;
  using PriraTor.WebApps.Integrations.EIS;
  using WelroMex.API.Pages.Shared.Fields.Models;
  using WelroMex.Integrations;
  using WelroMex.MVC.Shared.Fields;
  using WelroMex.Session;
  using PriraTor.IntegrationServices.Client;
  using MediatR;
  using PriraTor.WebApps.Metadata;
  using PriraTor.WebApps.Util.Filter;

  public class ExecuteIntegrationLookupHandler : IRequestHandler<ExecuteIntegrationLookup, IntegrationLookupResponse>
  {
    private readonly IFieldLocatorStrategy _fieldLocator;
    private readonly IIntegrationService _integrationService;
    private readonly ISessionService _sessionService;
    private readonly IFormMetadataFactory _metadataFactory;

    public ExecuteIntegrationLookupHandler(IFieldLocatorStrategy fieldLocator, IIntegrationService integrationService, ISessionService sessionService, IFormMetadataFactory metadataFactory)
    {
      _fieldLocator = fieldLocator;
      _integrationService = integrationService;
      _sessionService = sessionService;
      _metadataFactory = metadataFactory;
    }

    public async Task<IntegrationLookupResponse> Handle(ExecuteIntegrationLookup request, CancellationToken cancellationToken)
    {
      // The field is found by page id and field id; the lookup action run later comes from its
      // IntegrationAction.
      var field = _fieldLocator.GetField<ConnectorLookupField>(request.PageId, request.FieldId);
      // The session is read before the first await, past which the request's context may be gone.
      var session = getSession(out var s) ? s : null;
      var integration = await getIntegration(field);

      var lookupResult = await executeLookup(cancellationToken, request, integration, field.IntegrationAction, field, session);

      return buildResponse(lookupResult);
    }

    private IntegrationLookupResponse buildResponse(IntegrationLookupResponse results)
    {
      return new IntegrationLookupResponse
      {
        Values = results.Values.Select(v => new IntegrationLookupValue
        {
          Key = v.Value, 
          Value = v.Key
        }).ToArray()
      };
    }

    private async Task<IIntegrationInstance> getIntegration(ConnectorLookupField field)
    {
      return await _integrationService.GetInstance(field.ConnectorSource, CancellationToken.None);
    }

    /// <summary>
    /// The filter needs the metadata from getFields, and SettingMapper.Map needs the finished
    /// filter, so setting values can be resolved against the user, the form fields and the session
    /// password.
    /// </summary>
    private async Task<IntegrationLookupResponse> executeLookup(CancellationToken ct, ExecuteIntegrationLookup request, IIntegrationInstance integration, string actionId, ConnectorLookupField field, ISession session)
    {
      var overrides = getOverrides(session, integration.Id);
      var fields = await getFields(request.PageId, request.Request.Fields, ct);
      var filter = createFilter(session, fields);
      var clientAuth = getClientAuth(integration.Id, session);

      var settings = await SettingMapper.Map(field.Settings, filter);

      var result = await _integrationService.ExecuteLookup(integration.Id, actionId, settings, ct, new IntegrationOptions(filter, clientAuth, overrides)).ConfigureAwait(false);

      return generateModel(result);
    }

    /// <summary>
    /// Turns the posted name/value pairs into a metadata collection typed by the page's field
    /// definitions. A null dictionary short-circuits to the shared empty collection, so the filter
    /// can still be built when no form values were sent.
    /// </summary>
    private async Task<IMetadataCollection> getFields(string pageId, Dictionary<string, string> requestFields, CancellationToken ct)
    {
      if (requestFields == null)
      {
        return PriraTor.WebApps.Metadata.Values.MetadataCollection.Empty;
      }

      var fields = _fieldLocator.GetFields(pageId);
      var values = new NameValueCollection();
      foreach (var f in requestFields)
      {
        values.Add(f.Key, f.Value);
      }

      return await _metadataFactory.From(values, fields, ct, true);
    }

    /// <summary>
    /// An Unauthorised status is turned into an HTTP 401 before any values are read. Any other
    /// status falls through, and each returned value's Name and Value become the entry's Key and
    /// Value.
    /// </summary>
    private IntegrationLookupResponse generateModel(LookupResponse result)
    {
      if (result.StatusCode == LookupResponseStatusCode.Unauthorised)
      {
        throw new System.Web.Http.HttpResponseException(HttpStatusCode.Unauthorized);
      }

      return new IntegrationLookupResponse
      {
        Values = result.Values.Select(v => new IntegrationLookupValue
        {
          Key = v.Name,
          Value = v.Value
        }).ToArray()
      };
    }

    /// <summary>
    /// Returns true with a null session when the request carries no session id, so having no id is
    /// not a failure. Otherwise the flag and session come from the session service, and Handle
    /// keeps the session only when the flag is true.
    /// </summary>
    private bool getSession(out ISession session)
    {
      session = null;

      var id = WelroMex.Session.Session.Get();
      if (id == null)
      {
        return true;
      }

      return _sessionService.TryGet(id, out session, true);
    }

    /// <summary>
    /// Exposes the current user, the form metadata and the session's own credential password to the
    /// filter. A missing session or missing credentials give an empty string rather than null.
    /// </summary>
    private IFilterContext createFilter(ISession session, IMetadataCollection fields)
    {
      return new FilterContextBuilderFactory().Default()
        .AddCurrentUser()
        .AddMetadata(fields)
        .AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
        .Build();
    }

    /// <summary>
    /// Fills Username and Password only when the session has an entry for this integration id and
    /// that entry has credentials. Otherwise the dictionary stays empty; for example, with no
    /// session it has zero keys.
    /// </summary>
    private IDictionary<string, string> getOverrides(ISession session, string integrationId)
    {
      var overrides = new Dictionary<string, string>();
      
      if (session  != null && session.TryGetIntegration(integrationId, out var currentIntegration) && currentIntegration.Credentials != null)
      {
        overrides["Username"] = currentIntegration.Credentials.Username;
        overrides["Password"] = currentIntegration.Credentials.Password;
      }

      return overrides;
    }

    private IDictionary<string, string> getSettings( ConnectorLookupField field)
    {
      return field.Settings.ToDictionary(s => s.Key, s => s.Value);
    }

    /// <summary>
    /// Returns null when there is no session or when the session has no entry for this integration
    /// id.
    /// </summary>
    private ClientAuthorisation getClientAuth(string integrationId, ISession session)
    {
      if (session != null && session.TryGetIntegration(integrationId, out var currentIntegration))
      {
        return currentIntegration.ClientAuthorisation;
      }

      return null;
    }
  }
}
