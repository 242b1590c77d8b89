using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Files;

namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// A file carried by a bundle beside its subject.
    /// </summary>
    public interface IAttachment
    {
        IAttachmentInfo Info { get; }

        /// <summary>
        /// A new stream over the content; the caller disposes it.
        /// </summary>
        Stream Open();

        /// <summary>
        /// Replaces the content with the stream's.
        /// </summary>
        Task OverwriteFrom(Stream stream);
    }
}
