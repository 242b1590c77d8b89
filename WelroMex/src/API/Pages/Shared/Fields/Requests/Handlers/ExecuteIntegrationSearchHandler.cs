/*
 * Runs an integration search for a find field and returns the service's SearchResponse wrapped in
 * IntegrationSearchResults. Handle locates the field, reads the caller's session and resolves the
 * integration by the field's IntegrationId. executeSearch builds credential overrides, client
 * authorisation and a filter context from the posted form values, maps the search settings through
 * that filter and converts the payload's constraints, then calls the service with the search's
 * action id. A request without a session still runs, with empty overrides and no client
 * authorisation.
 */
namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers
{
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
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
  using SearchConstraint = PriraTor.WebApps.Integrations.EIS.SearchConstraint;

  public class ExecuteIntegrationSearchHandler : IRequestHandler<ExecuteIntegrationSearch, IntegrationSearchResults>
  {
    private readonly IIntegrationService _integrationService;
    private readonly IFieldLocatorStrategy _fieldLocator;
    private readonly ISessionService _sessionService;
    private readonly IFormMetadataFactory _metadataFactory;

    public ExecuteIntegrationSearchHandler(IIntegrationService integrationService, IFieldLocatorStrategy fieldLocator, ISessionService sessionService, IFormMetadataFactory metadataFactory)
    {
      _integrationService = integrationService;
      _fieldLocator = fieldLocator;
      _sessionService = sessionService;
      _metadataFactory = metadataFactory;
    }

    public async Task<IntegrationSearchResults> Handle(ExecuteIntegrationSearch request, CancellationToken cancellationToken)
    {
      var field = _fieldLocator.GetField<IntegrationFindField>(request.PageId, request.FieldId);
      // The session is read before the first await, past which the request's context may be gone.
      var session = getSession(out var s) ? s : null;
      var integration = await getIntegration(field);

      // The action id comes from the field's Search configuration, and the payload supplies form
      // values, constraints, mode and type.
      var searchResult = await executeSearch(cancellationToken, request.Payload, integration, field.Search.ActionId, field, request.PageId, session);

      return buildResponse(searchResult);
    }

    private IntegrationSearchResults buildResponse(SearchResponse results)
    {
      return new IntegrationSearchResults(results);
    }

    private async Task<IIntegrationInstance> getIntegration(IntegrationFindField field)
    {
      return await _integrationService.GetInstance(field.IntegrationId, CancellationToken.None);
    }

    /// <summary>
    /// The metadata must exist before the filter is built, and the filter must exist before the
    /// settings are mapped, because SettingMapper resolves setting values through it.
    /// </summary>
    private async Task<SearchResponse> executeSearch(CancellationToken ct, IntegrationSearchPayload payload, IIntegrationInstance integration, string actionId, IntegrationFindField field, string pageId, ISession session)
    {
      var overrides = getOverrides(session, integration.Id);
      var fields = await getFields(pageId, payload.Fields, ct);
      var filter = createFilter(session, fields);
      var clientAuth = getClientAuth(integration.Id, session);

      var settings = await SettingMapper.Map(field.Search.Settings, filter);
      // Select is deferred, so each constraint is converted only when the service enumerates the
      // sequence. A null payload.Constraints throws here immediately.
      var constraints = payload.Constraints.Select(c => new SearchConstraint
      {
        FieldId = c.FieldId,
        Operator = c.Operator,
        Value = c.Value
      });
      var mode = payload.Mode;
      var type = payload.Type;

      // The integration instance itself is passed, not just its id, and the action id goes last;
      // the arguments must stay in the order the service's ExecuteSearch expects.
      return await _integrationService.ExecuteSearch(integration, settings, ct, constraints, mode, type, filter, null, overrides, clientAuth, actionId).ConfigureAwait(false);
    }

    /// <summary>
    /// A null field dictionary gives the shared empty metadata collection. Otherwise the posted
    /// values are typed against the page's field definitions by the metadata factory.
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
    /// Returns null unless the session holds an entry for this integration id.
    /// </summary>
    private ClientAuthorisation getClientAuth(string integrationId, ISession session)
    {
      if (session != null && session.TryGetIntegration(integrationId, out var currentIntegration))
      {
        return currentIntegration.ClientAuthorisation;
      }

      return null;
    }

    /// <summary>
    /// Returns true with a null session when no session id exists. A failed lookup makes Handle
    /// fall back to a null session as well.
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
    /// The session's own credential password is added to the context, or an empty string when there
    /// is no session or no credentials.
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
    /// Adds Username and Password only when the session's entry for this integration has
    /// credentials; otherwise the returned dictionary is empty.
    /// </summary>
    private IDictionary<string, string> getOverrides(ISession session, string integrationId)
    {
      var overrides = new Dictionary<string, string>();

      if (session != null && session.TryGetIntegration(integrationId, out var currentIntegration) && currentIntegration.Credentials != null)
      {
        overrides["Username"] = currentIntegration.Credentials.Username;
        overrides["Password"] = currentIntegration.Credentials.Password;
      }

      return overrides;
    }
  }
}
