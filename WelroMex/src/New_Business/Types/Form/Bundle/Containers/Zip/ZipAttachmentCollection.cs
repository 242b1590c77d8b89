/*
 * Manages attachments under the attachments/ folder of a zip archive through an index.xml entry
 * there. Construction reads that index, or creates and writes an empty one when it is absent, then
 * builds the attachment cache from it. Flush writes the index back and rebuilds the cache, so
 * Count reflects the index as of the last load or flush.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelroMex.New_Business.System.Proxies.Zip;
using WelroMex.New_Business.Types.Form.Bundle.Data;
using WelroMex.New_Business.Types.Form.Bundle.Data.Xml;
using WelroMex.New_Business.Types.Readers;

namespace WelroMex.New_Business.Types.Form.Bundle.Containers.Zip
{
    public partial class ZipAttachmentCollection : IAttachmentCollection
    {
        private List<IAttachment> _cache;
        public delegate ZipAttachmentCollection Factory(IArchiveProxy zip);

        private readonly IArchiveProxy _zip;

        private IAttachmentIndex _index;

        private readonly ITypeReader<IAttachmentIndex> _indexReader;

        /// <summary>
        /// The index and the attachment entries sit under this prefix, for example
        /// "attachments/index.xml".
        /// </summary>
        public const string AttachmentRoot = "attachments/";
        public ZipAttachmentCollection(IArchiveProxy zip, ITypeReader<IAttachmentIndex> indexReader)
        {
            _zip = zip;
            _indexReader = indexReader;

            LoadAttachments();
        }

        private void LoadAttachments()
        {
            // SingleOrDefault throws if more than one entry has this name.
            if (_zip.Entries.SingleOrDefault(e => e.FullName == $"{AttachmentRoot}index.xml") == null)
            {
                GenerateIndex();
            }
            else
            {
                ReadIndex();
            }
            UpdateCache();
        }

        private void UpdateCache()
        {
            // Rebuilt from the index on each load and flush. Each ZipAttachment is given its own
            // entry, named by the attachment's id under AttachmentRoot.
            _cache = _index.Attachments.Select(a => new ZipAttachment(a, _zip.GetEntry(AttachmentRoot + a.Id))).ToList<IAttachment>();
        }

        private void ReadIndex()
        {
            using (var stream = _zip.GetEntry($"{AttachmentRoot}index.xml").Open())
            {
                _index = _indexReader.Read(stream);
            }
        }

        private void GenerateIndex()
        {
            // Creating the entry first lets FlushIndex open it with GetEntry.
            _zip.CreateEntry($"{AttachmentRoot}index.xml");
            _index = new XmlAttachmentIndex();
            // FlushIndex is used here rather than Flush because LoadAttachments builds the cache
            // right after this returns.
            FlushIndex();
        }

        private void FlushIndex()
        {
            using (var stream = _zip.GetEntry($"{AttachmentRoot}index.xml").Open())
            {
                _indexReader.Write(_index, stream);
            }
        }

        public void Flush()
        {
            FlushIndex();
            UpdateCache();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reads the cache, not the index, so index changes are not counted until Flush.
        /// </summary>
        public int Count => _cache.Count;
    }
}
