/*
 * Reads the metadata and history entries of a bundle archive. The constructor calls readMetadata
 * after info, subject and artefacts are set up.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive
{
    public partial class ArchiveBundle
    {
        public const string MetadataEntry = "metadata.xml";
        public const string HistoryEntry = "history.xml";

        /// <summary>
        /// Stays null when the archive has no metadata.xml.
        /// </summary>
        public IMetadataCollection Metadata { get; set; }

        /// <summary>
        /// Starts as an empty list, which is kept when the archive has no history.xml.
        /// </summary>
        public IEnumerable<IHistoryEvent> History { get; private set; } = new List<IHistoryEvent>();

        partial void readMetadata()
        {
            var metadata = _archive.GetEntry(MetadataEntry);
            if (metadata != null)
            {
                using (var stream = metadata.Open())
                {
                    // Each entry stream is disposed as soon as its reader returns.
                    Metadata = new XmlMetadataReader().Read(stream);
                }
            }

            var history = _archive.GetEntry(HistoryEntry);
            if (history != null)
            {
                using (var stream = history.Open())
                {
                    History = new XmlHistoryReader().Read(stream);
                }
            }
        }
    }
}
