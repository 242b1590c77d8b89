using System;
using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages.Indexing.Processing
{
    public abstract class ProcessorStageBase : IProcessorStage
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Which parts of the item, which metadata and which queues go with the output, and in
        /// which format.
        /// </summary>
        public OutputSelection Selected { get; set; }
    }

    /// <summary>
    /// Sends the item to a route of a server instance (TargetId).
    /// </summary>
    public class PriraTorServerStage : ProcessorStageBase
    {
        public enum ReturnTypes
        {
            /// <summary>
            /// Nothing comes back.
            /// </summary>
            None,
            Single,
            Multiple
        }

        public Guid TargetId { get; set; }
        public Guid? RouteId { get; set; }
        public string RouteName { get; set; }
        public ReturnTypes ReturnType { get; set; }
    }

    /// <summary>
    /// Writes the item's files (and metadata) to a folder.
    /// </summary>
    public class ExportFileProcessorStage : ProcessorStageBase
    {
        public string Directory { get; set; }
        public string Filename { get; set; }
        public bool UniqueFilename { get; set; }
        public bool IncludeMetadata { get; set; }
    }

    /// <summary>
    /// Uploads the item through an integration action.
    /// </summary>
    public class UploadProcessorStage : ProcessorStageBase
    {
        public string IntegrationId { get; set; }
        public string ActionId { get; set; }

        /// <summary>
        /// Values of the upload's built-in fields, of its settings and of the fields of its own,
        /// by id.
        /// </summary>
        public IDictionary<string, string> BuiltIn { get; set; } = new Dictionary<string, string>();
        public IDictionary<string, string> Upload { get; set; } = new Dictionary<string, string>();
        public IDictionary<string, string> Custom { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Moves the item into a queue of an indexing page.
    /// </summary>
    public class IndexingProcessorStage : ProcessorStageBase
    {
        public string PageId { get; set; }
        public string QueueTypeId { get; set; }
        public string QueueId { get; set; }
        public string QueueName { get; set; }
    }
}
