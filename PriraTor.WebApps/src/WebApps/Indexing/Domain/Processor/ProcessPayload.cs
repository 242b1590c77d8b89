using System.Collections.Generic;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Indexing.Domain.Processor
{
    /// <summary>
    /// What a user asked for when sending an item to an action: the action, the item's metadata at
    /// that moment and which parts of its file go to the outputs.
    /// </summary>
    public class ProcessPayload
    {
        public string ActionId { get; set; }

        public IMetadataCollection Metadata { get; set; }

        public string User { get; set; }

        public string SessionId { get; set; }

        /// <summary>
        /// Null leaves the selection to the stage configuration.
        /// </summary>
        public FileSelection FileSelection { get; set; }
    }

    /// <summary>
    /// The parts of the item's file chosen in the viewer; attachments and artefacts by id.
    /// </summary>
    public class FileSelection
    {
        public bool Subject { get; set; }

        public Dictionary<string, bool> Attachments { get; set; }

        public Dictionary<string, bool> Artefacts { get; set; }
    }
}
