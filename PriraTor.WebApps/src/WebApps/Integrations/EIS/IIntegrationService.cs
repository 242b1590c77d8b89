using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS.Templates;

namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// The site's access to its integration instances and, through the integration service, to
    /// the outside systems behind them. The calls that fill placeholders in settings are in
    /// IIntegrationService.Metadata.cs.
    /// </summary>
    public partial interface IIntegrationService
    {
        Task<IIntegrationInstance> GetInstance(string integrationId, CancellationToken cancellationToken = default);

        Task<IEnumerable<IIntegrationInstance>> GetInstances(CancellationToken ct);

        Task<IIntegrationType> GetType(string typeId, CancellationToken ct);

        Task<BrowseTemplate> GetBrowseTemplate(string integrationId, string actionId, CancellationToken ct);

        Task<IEnumerable<ActionInfo>> GetBrowseActions(string instanceId, CancellationToken cancellationToken);

        Task<SearchTemplate> GetSearchTemplate(string instanceId, string actionId, CancellationToken cancellationToken);

        Task<IEnumerable<ActionInfo>> GetSearchActions(string instanceId, CancellationToken cancellationToken);

        Task<IEnumerable<ActionInfo>> GetUploadActions(string instanceId, CancellationToken cancellationToken);

        Task<IEnumerable<UploadTask>> GetUploadTasks(CancellationToken ct, DateTime? dateTime);

        Task AddFileToUploadTask(UploadTask uploadTask, string fileName, Stream stream, CancellationToken ct);

        Task BeginUploadTask(UploadTask uploadTask, CancellationToken ct);

        /// <summary>
        /// Ends when the integration service reports the upload task completed; fails with the
        /// service's message when it reports the task failed.
        /// </summary>
        Task WatchUploadTask(UploadTask uploadTask, string pageId, string userId, string documentName);

        Task<LookupTemplate> GetLookupTemplate(string instanceId, string actionId, CancellationToken cancellationToken);

        Task<IEnumerable<ActionInfo>> GetLookupActions(string instanceId, CancellationToken cancellationToken);

        Task<IEnumerable<ActionInfo>> GetDownloadActions(string instanceId, CancellationToken cancellationToken);

        /// <summary>
        /// Whether the site knows where the integration service is.
        /// </summary>
        bool IsConfigured();
    }
}
