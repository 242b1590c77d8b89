using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;

namespace PriraTor.WebApps.Forms.Templates
{
    /// <summary>
    /// Values a form of a page can start from.
    /// </summary>
    public interface ITemplate
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>
        /// The user who made the template through the account templates; null for a template of the page.
        /// </summary>
        string User { get; }

        IMetadataCollection Metadata { get; }
    }

    public interface ITemplateService
    {
        Task<IEnumerable<ITemplate>> GetAll(string pageId, CancellationToken cancellationToken);

        /// <summary>
        /// The template of the page; null when there is none.
        /// </summary>
        Task<ITemplate> Get(string pageId, Guid templateId, CancellationToken cancellationToken);

        /// <summary>
        /// A new template without values, of the user or (null) of the page; the result is its id.
        /// </summary>
        Task<Guid> Create(string pageId, string name, string user, CancellationToken cancellationToken);

        Task Update(string pageId, Guid templateId, IMetadataCollection metadata, CancellationToken cancellationToken);

        Task Delete(string pageId, Guid templateId, CancellationToken cancellationToken);
    }

    /// <summary>
    /// template.xml of a template.
    /// </summary>
    [XmlRoot("Template")]
    public class TemplateInfo : ITemplate
    {
        public Guid Id { get; set; }

        public string PageId { get; set; }

        public string Name { get; set; }

        public string User { get; set; }

        [XmlElement("Metadata")]
        public XmlMetadataProxy SavedMetadata { get; set; }

        [XmlIgnore]
        public IMetadataCollection Metadata => SavedMetadata?.Metadata;
    }

    /// <summary>
    /// Reads and writes template.xml.
    /// </summary>
    public class XmlTemplateReader
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TemplateInfo));

        public TemplateInfo Read(Stream stream) => (TemplateInfo)Serializer.Deserialize(stream);

        public void Write(TemplateInfo template, Stream stream) => Serializer.Serialize(stream, template);
    }
}
