namespace WelroMex.New_Business.Services
{
    /// <summary>
    /// Represents a POCO class that represents the binding model for an uploads task
    /// </summary>
    public class UploadTask
    {
        /// <summary>
        /// Gets the id of the task.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the id of the user of the task.
        /// </summary>
        public string UserId { get; internal set; }
        
        /// <summary>
        /// Gets the page id of the task.
        /// </summary>
        public string PageId { get; internal set; }
        
        /// <summary>
        /// Gets the internal id of the task.
        /// </summary>
        public string InternalId { get; internal set; }
        
        /// <summary>
        /// Gets the status of the task.
        /// </summary>
        public string Status { get; internal set; }
    }

    /// <summary>
    /// Holds what an integration upload needs: the target instance, its fields and settings, and
    /// the file to send.
    /// </summary>
    public class IntegrationUploadPayload
    {
        public PriraTor.WebApps.Integrations.EIS.IIntegrationInstance Instance { get; internal set; }
        public global::System.Collections.Generic.IEnumerable<PriraTor.IntegrationServices.Client.Setting> BuiltInFields { get; internal set; }
        public global::System.Collections.Generic.IEnumerable<PriraTor.IntegrationServices.Client.Setting> UploadSettings { get; internal set; }
        public global::System.IO.FileInfo File { get; internal set; }
    }

    /// <summary>
    /// Represents a non-persistent implementation of the <see cref="IUploadRepository"/> interface
    /// that stores all information in-memory (all information is lost at the end of the session).
    /// </summary>
    public class InMemoryUploadRepository : IUploadRepository
    {

    }
}
