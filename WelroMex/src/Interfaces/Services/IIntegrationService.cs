/*
 * Declares the contract for working with configured integrations: finding instances and their
 * types, browsing nodes, listing search types and running searches, preparing uploads, and
 * checking user authorisation. The browse, search, upload-setup and authorisation calls each take
 * an IIntegrationInstance, which GetIntegrationInstance or GetIntegrationInstances supply,
 * together with an IntegrationPlaceholderInjector. All of them except
 * GetInteractiveAuthorisationParameters also take a ClientAuthorisation. Uploads chain through
 * their types: CreateUploadTask takes an UploadDefaultPropertiesTemplate, and AddFileToUploadTask
 * and BeginUploadtask both take the UploadTask it returns.
 */
using PriraTor.IntegrationServices.Client;
using WelroMex.Integrations;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.Interfaces.Services
{
    public interface IIntegrationService
    {
        Task<IIntegrationInstance> GetIntegrationInstance(string integrationId, CancellationToken ct);
        Task<IIntegrationType> GetIntegrationType(string typeId, CancellationToken ct);
        /// <summary>
        /// Parameter order differs between methods: here overrides comes before the injector, while
        /// GetIntegrationSerarchTypes puts the injector first, so named arguments help callers
        /// match each signature.
        /// </summary>
        Task<GetNodeChildrenResponse> GetNodeChildren(IIntegrationInstance integration,
            IDictionary<string, string> fieldSettings, string nodeId, CancellationToken ct,
            IDictionary<string, string> overrides, IntegrationPlaceholderInjector getInjector,
            ClientAuthorisation clientAuthorisation, string actionId = null);
        /// <summary>
        /// Takes the same arguments in the same order as GetNodeChildren, but returns a single
        /// GetNodeResponse for nodeId.
        /// </summary>
        Task<GetNodeResponse> GetNodeDetails(IIntegrationInstance integration,
            IDictionary<string, string> fieldSettings,
            string nodeId, CancellationToken ct, IDictionary<string, string> overrides,
            IntegrationPlaceholderInjector getInjector,
            ClientAuthorisation clientAuthorisation, string actionId = null);
        Task<IEnumerable<SearchType>> GetIntegrationSerarchTypes(IIntegrationInstance instance, IDictionary<string, string> searchSettings, CancellationToken ct, IntegrationPlaceholderInjector injector, IDictionary<string, string> overrides, ClientAuthorisation clientAuthorisation, string actionId = null);
        Task<SearchResponse> PostExecuteSearch(IIntegrationInstance instance,
            IDictionary<string, string> searchSettings,
            CancellationToken ct, IEnumerable<SearchConstraint> constraints, SearchQueryOperator logicalOperator,
            string typeId, IntegrationPlaceholderInjector injector, string parentId, IDictionary<string, string> overrides, ClientAuthorisation clientAuthorisation, string actionId = null);
        Task<IEnumerable<IIntegrationInstance>> GetIntegrationInstances(CancellationToken ct);
        /// <summary>
        /// Only actionId, overrides and cached are optional, defaulting to null, null and false, so
        /// a minimal call passes the instance, token, injector and authorisation.
        /// </summary>
        Task<UploadDefaultPropertiesTemplate> GetUploadDefaultPropertiesTemplate
            (IIntegrationInstance instance, CancellationToken ct,
                IntegrationPlaceholderInjector injector, ClientAuthorisation clientAuthorisation, string actionId = null,
                IDictionary<string, string> overrides = null,
                bool cached = false);
        /// <summary>
        /// Unlike the browse and search calls, overrides is optional here and there is no actionId.
        /// </summary>
        Task<UploadTask> CreateUploadTask(IIntegrationInstance instance, UploadDefaultPropertiesTemplate configuration,
            CancellationToken ct,
            IEnumerable<UploadFile> files, IntegrationPlaceholderInjector injector, ClientAuthorisation clientAuthorisation,
            IDictionary<string, string> overrides = null);

        Task AddFileToUploadTask(UploadTask uploadTask, string filename, System.IO.Stream stream,
            CancellationToken ct);

        Task BeginUploadtask(UploadTask uploadTask, CancellationToken ct);

        Task<InteractiveAuthorisationParameters> GetInteractiveAuthorisationParameters(IIntegrationInstance instance,
            IntegrationPlaceholderInjector injector, IDictionary<string, string> connectionSettingsOverrides,
            CancellationToken ct);

        /// <summary>
        /// Both authorisation calls name their override dictionary connectionSettingsOverrides and
        /// take a cancellation token last.
        /// </summary>
        Task<CheckUserAuthResponse> CheckUserAuth(IIntegrationInstance instance, IntegrationPlaceholderInjector injector,
            ClientAuthorisation clientAuthorisation, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct);
    }
}
