/*
 * Manages the artefacts stored under the artefacts/ folder of a zip archive, driven by an
 * index.xml entry in that folder. On construction the index is read, or created empty and written
 * when absent, and the artefact cache is rebuilt from it. Create records a new item in the
 * in-memory index and opens a new archive entry. Flush writes the index back and rebuilds the
 * cache, so Artefacts and Count follow the index as last flushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelroMex.Injection;
using WelroMex.New_Business.System.Proxies.Zip;
using WelroMex.New_Business.Types.Form.Bundle.Data;
using WelroMex.New_Business.Types.Form.Bundle.Data.Xml;
using WelroMex.New_Business.Types.Readers;

namespace WelroMex.New_Business.Types.Form.Bundle.Containers.Zip
{
    public partial class ZipArtefactCollection : IArtefactCollection
    {
        private readonly IArchiveProxy _zip;

        private readonly ITypeReader<IArtefactIndex> _indexReader;

        private IArtefactIndex _index;

        private List<IArtefact> _cache;

        [DelegateFactory]
        public delegate ZipArtefactCollection Factory(IArchiveProxy zip);

        private const string ArtefactRoot = "artefacts/";
        public ZipArtefactCollection(IArchiveProxy zip, ITypeReader<IArtefactIndex> indexReader)
        {
            _zip = zip;
            _indexReader = indexReader;

            LoadArtefacts();
        }

        private void LoadArtefacts()
        {
            // SingleOrDefault also throws if the archive holds two entries with this name.
            if (_zip.Entries.SingleOrDefault(e => e.FullName == $"{ArtefactRoot}index.xml") == null)
            {
                GenerateIndex();
            }
            else
            {
                ReadIndex();
            }
            UpdateCache();
        }

        private void ReadIndex()
        {
            using (var stream = _zip.GetEntry($"{ArtefactRoot}index.xml").Open())
            {
                _index = _indexReader.Read(stream);
            }
        }

        private void GenerateIndex()
        {
            // The entry must exist before Flush, which opens it through GetEntry.
            _zip.CreateEntry($"{ArtefactRoot}index.xml");
            _index = new XmlArtefactIndex();
            Flush();
        }

        public void Flush()
        {
            using (var stream = _zip.GetEntry($"{ArtefactRoot}index.xml").Open())
            {
                _indexReader.Write(_index, stream);
            }
            UpdateCache();
        }

        public IReadOnlyCollection<IArtefact> Artefacts => _cache.AsReadOnly();

        public IBundleFileCreationHandle Create(IArtefactInfo info)
        {
            var castInfo = info as XmlArtefactIndexItem;
            if (castInfo == null)
            {
                throw new ArgumentException("xml");
            }

            // For a name of "report.pdf", the index path and the entry name both become
            // "artefacts/report.pdf".
            castInfo.Path = ArtefactRoot + castInfo.Name;
            _index.Add(castInfo);

            // The handle receives Flush as its callback; until Flush runs, the new item exists
            // only in the in-memory index.
            return new ZipFileHandle(_zip.CreateEntry(ArtefactRoot + info.Name), Flush);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _cache.Count;
    }
}
