using System.IO;

namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// A file generated from a bundle's subject.
    /// </summary>
    public interface IArtefact
    {
        IArtefactInfo Info { get; }

        /// <summary>
        /// A new stream over the content; the caller disposes it.
        /// </summary>
        Stream Open();
    }
}
