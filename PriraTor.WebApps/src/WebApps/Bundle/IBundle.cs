using System.Collections.Generic;

namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// A subject file with its attachments, the artefacts generated from it, its metadata and its
    /// history. Metadata and History are declared in IBundle.Metadata.cs.
    /// </summary>
    public partial interface IBundle
    {
        IBundleInfo Info { get; }

        ISubjectFile Subject { get; }

        IEnumerable<IAttachment> Attachments { get; }

        IEnumerable<IArtefact> Artefacts { get; }
    }
}
