/*
 * Adapts an IArtefact to IIndexingItemFile. Each property reads through to the artefact's Info on
 * every access, Type is always "artefact", and Open delegates to the artefact.
 */
using PriraTor.WebApps.Bundle;
using WelroMex.New_Core.Interfaces.Types;
using System.IO;

namespace WelroMex.Pages.RIA.Indexing
{
    class IndexedArtefactItemFile : IIndexingItemFile
    {
        readonly IArtefact _artefact;

        public IndexedArtefactItemFile(IArtefact artefact)
        {
            _artefact = artefact;
        }

        public string Name => _artefact.Info.Name;
        public string Type => "artefact";
        public string Id => _artefact.Info.Id;
        public long Length => _artefact.Info.Length;
        public Stream Open() => _artefact.Open();
    }
}
