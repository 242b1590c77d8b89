/*
 * Adapts an IAttachment to IIndexingItemFile. Name, Id and Length are read from its Info on each
 * access, Type is always "attachment", and Open delegates.
 */
using System.IO;
using PriraTor.WebApps.Bundle;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.Pages.RIA.Indexing
{
    class IndexedAttachmentItemFile : IIndexingItemFile
    {
        readonly IAttachment _file;

        public IndexedAttachmentItemFile(IAttachment file)
        {
            _file = file;
        }

        public string Name => _file.Info.Name;
        public string Type => "attachment";
        public string Id => _file.Info.Id;
        public long Length => _file.Info.Length;
        public Stream Open() => _file.Open();
    }
}
