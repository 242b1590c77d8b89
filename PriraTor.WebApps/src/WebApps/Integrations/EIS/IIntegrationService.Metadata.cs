/*
 * Declares the half of IIntegrationService whose calls carry context for one call. Some take an
 * IntegrationOptions that bundles filter, client authorisation and instance overrides. Others take
 * those parts as separate parameters. Some name the instance by id, and others take the
 * IIntegrationInstance itself.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS.Templates;
using PriraTor.WebApps.Util.Filter;

namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// The calls whose connection settings may hold placeholders, filled from a filter context
    /// (PriraTor.WebApps.Util.Filter) before they are sent.
    /// </summary>
    public partial interface IIntegrationService
    {
        Task<GetNodeResponse> GetNodeDetails(string instanceId, IDictionary<string, string> browseSettings, string nodeId, string actionId = null, IntegrationOptions integrationOptions = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Here the settings are called fieldSettings and the options options, not browseSettings
        /// and integrationOptions as in GetNodeDetails, so named arguments must follow each
        /// signature.
        /// </summary>
        Task<GetNodeChildrenResponse> GetNodeChildren(string instanceId, IDictionary<string, string> fieldSettings, string nodeId, string actionId = null, IntegrationOptions options = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// The cancellation token comes before the optional options here, so it must always be
        /// passed.
        /// </summary>
        Task<IEnumerable<SearchType>> GetSearchTypes(string instanceId, IDictionary<string, string> searchSettings, string actionId, CancellationToken cancellationToken, IntegrationOptions integrationOptions = null);

        /// <summary>
        /// No parameter is optional; filter, overrides and client authorisation come one by one
        /// instead of as an IntegrationOptions.
        /// </summary>
        Task<SearchResponse> ExecuteSearch(IIntegrationInstance instance, IDictionary<string, string> searchSettings,
            CancellationToken ct, IEnumerable<SearchConstraint> constraints, SearchQueryOperator logicalOperator, string typeId, IFilterContext filter, string parentId,
            IDictionary<string, string> overrides, ClientAuthorisation clientAuthorisation, string actionId);

        /// <summary>
        /// The configuration is the template GetUploadDefaultPropertiesTemplate returns; the
        /// options follow the token and must be passed.
        /// </summary>
        Task<UploadTask> CreateUploadTask(string instanceId, UploadDefaultPropertiesTemplate configuration,
            CancellationToken ct, IEnumerable<UploadFile> files, IntegrationOptions options, string actionId = null);

        /// <summary>
        /// Unlike CreateUploadTask, this takes filter and client authorisation separately;
        /// overrides default to null and cached to false.
        /// </summary>
        Task<UploadDefaultPropertiesTemplate> GetUploadDefaultPropertiesTemplate(string instanceId, IFilterContext filter, ClientAuthorisation clientAuthorisation, string actionId, CancellationToken cancellationToken, IDictionary<string, string> overrides = null, bool cached = false);

        Task<LookupResponse> ExecuteLookup(string instanceId, string actionId, IDictionary<string, string> lookup, CancellationToken cancellationToken, IntegrationOptions options = null);

        Task<CheckUserAuthResponse> CheckUserAuth(IIntegrationInstance instance, IFilterContext filter, ClientAuthorisation clientAuthorisation, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct);

        /// <summary>
        /// Takes no ClientAuthorisation, unlike CheckUserAuth, and only the instance and filter are
        /// required.
        /// </summary>
        Task<InteractiveAuthorisationParameters> GetInteractiveAuthorisationParameters(IIntegrationInstance instance, IFilterContext filter, IDictionary<string, string> connectionSettingsOverrides = null, CancellationToken ct = default);
    }
}
