using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Indexing.Processing.PreProcessing
{
    /// <summary>
    /// Takes the metadata that a capture server wrote beside a processed file into the item's file.
    /// </summary>
    public interface ICaptureMetadataImportStrategy
    {
        Task Apply(IFile file, IIndexingPage page, PreProcessorStageContext context, Stream metadata);
    }

    /// <summary>
    /// Reads the metadata XML and merges the values of the page's fields into the file's metadata.
    /// </summary>
    public class XmlCaptureMetadataImportStrategy : ICaptureMetadataImportStrategy
    {
        private readonly XmlMetadataReader _reader = new XmlMetadataReader();

        public Task Apply(IFile file, IIndexingPage page, PreProcessorStageContext context, Stream metadata)
        {
            var imported = _reader.Read(metadata);
            var fields = page.Fields.Select(f => f.FieldName).ToList();
            var known = new MetadataCollection(imported.Where(m => fields.Contains(m.Id)));
            if (file.Metadata == null)
                file.Metadata = new MetadataCollection();
            file.Metadata.Merge(known);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Writes a file's metadata for an outside worker.
    /// </summary>
    public interface IBundleMetadataStrategy
    {
        void Write(IFile file, Stream output, IIndexingPage page);
    }

    /// <summary>
    /// Writes all of the file's metadata as XML.
    /// </summary>
    public class XmlBundleMetadataStrategy : IBundleMetadataStrategy
    {
        private readonly XmlMetadataReader _writer = new XmlMetadataReader();

        public void Write(IFile file, Stream output, IIndexingPage page) => _writer.Write(file.Metadata ?? MetadataCollection.Empty, output);
    }

    /// <summary>
    /// Finds the stage that follows a stage in its page's pipeline.
    /// </summary>
    public interface IStageResolverHelper
    {
        /// <summary>
        /// Null after the last stage.
        /// </summary>
        Guid? GetNextStage(PreProcessorStageContext context);
    }

    public class StageResolverHelper : IStageResolverHelper
    {
        private readonly IPreProcessingConfiguration _configuration;

        public StageResolverHelper(IPreProcessingConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Guid? GetNextStage(PreProcessorStageContext context) =>
            _configuration.For(context.PageId)
                .SkipWhile(s => s.Id != context.Stage?.Id)
                .Skip(1)
                .Select(s => (Guid?)s.Id)
                .FirstOrDefault();
    }
}
