using System.IO;
using System.Linq;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    /// <summary>
    /// Writes the item's metadata as XML: all of it when the stage's selection asks for all
    /// metadata, else only the page's fields.
    /// </summary>
    public class XmlIndexingMetadataOutputStrategy : IIndexingMetadataOutputStrategy
    {
        private readonly XmlMetadataReader _writer = new XmlMetadataReader();

        public void Write(IFile file, IIndexingPage page, ProcessorStageContext context, Stream output)
        {
            var all = (context.Stage as PriraTor.WebApps.Administration.Pages.Indexing.Processing.ProcessorStageBase)?.Selected?.Selection?.AllMetadata ?? true;
            IMetadataCollection metadata = file.Metadata ?? MetadataCollection.Empty;
            if (!all)
            {
                var fields = page.Fields.Select(f => f.FieldName).ToList();
                metadata = new MetadataCollection(metadata.Where(m => fields.Contains(m.Id)));
            }

            _writer.Write(metadata, output);
        }
    }
}
