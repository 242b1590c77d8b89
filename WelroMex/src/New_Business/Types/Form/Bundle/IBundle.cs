using WelroMex.New_Business.Types.Form.Bundle.Data;
using WelroMex.New_Business.Types.Readers;
using System;
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Primary contract for types capable of modeling a Bundle. A bundle is simply a container for both binary data and structured data.
    /// Binary data is held in Artefacts and Attachments and structured data is held within a Metadata object
    /// </summary>
    public interface IBundle : IDisposable
    {
        /// <summary>
        /// Collection of attachments in the bundle
        /// </summary>
        IAttachmentCollection Attachments { get; }

        /// <summary>
        /// Collection of artefacts in the bundle
        /// </summary>
        IArtefactCollection Artefacts { get; }

        /// <summary>
        /// Structured metadata that exists in the bundle
        /// </summary>
        IMetadataCollection Metadata { get; set; }

        /// <summary>
        /// Metadata about the bundle
        /// </summary>
        IBundleInfo Info { get; }

        /// <summary>
        /// History can only be appended to through IHistory.Add. Its read-only collection view
        /// offers no removal or clearing, so recorded events persist for the life of the bundle.
        /// </summary>
        IHistory History { get; }
    }
}
