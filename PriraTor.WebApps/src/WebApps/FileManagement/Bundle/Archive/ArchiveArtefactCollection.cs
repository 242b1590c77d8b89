/*
 * Lists the artefacts of a bundle archive from its index entry. The index is read once, at
 * construction, into a list. Each item becomes an ArchiveEntryFile, which opens its entry by path
 * only when it is used.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Abstractions.Archive;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Bundle.Archive.Index;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive
{
    /// <summary>
    /// The artefacts of a bundle archive, as named in artefacts/index.xml.
    /// </summary>
    public class ArchiveArtefactCollection : IEnumerable<IArtefact>
    {
        public const string IndexEntry = "artefacts/index.xml";

        /// <summary>
        /// Lets the bundle build a collection for its own archive, with the index reader already
        /// supplied.
        /// </summary>
        public delegate ArchiveArtefactCollection Factory(IArchiveProxy archive);

        private readonly List<IArtefact> _artefacts;

        public ArchiveArtefactCollection(IArchiveProxy archive, XmlArtefactIndexReader indexReader)
        {
            var index = archive.GetEntry(IndexEntry);
            // No index entry means an empty collection.
            if (index == null)
            {
                _artefacts = new List<IArtefact>();
                return;
            }

            using (var stream = index.Open())
            {
                // An indexed path with no matching entry still yields an artefact, whose Open then
                // throws FileNotFoundException.
                _artefacts = indexReader.Read(stream)
                    .Select(i => (IArtefact) new ArchiveEntryFile(archive, i.Path, i.Id, i.Name, i.Type))
                    .ToList();
            }
        }

        public IEnumerator<IArtefact> GetEnumerator() => _artefacts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
