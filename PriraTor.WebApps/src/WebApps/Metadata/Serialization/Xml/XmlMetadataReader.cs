using System.IO;
using System.Xml.Linq;

namespace PriraTor.WebApps.Metadata.Serialization.Xml
{
    /// <summary>
    /// Reads and writes a metadata collection as the XML of <see cref="XmlMetadataProxy"/>.
    /// </summary>
    public class XmlMetadataReader
    {
        public IMetadataCollection Read(Stream stream) => XmlMetadataProxy.ReadCollection(XDocument.Load(stream).Root);

        public void Write(IMetadataCollection input, Stream stream) =>
            new XDocument(XmlMetadataProxy.WriteCollection(input)).Save(stream);
    }
}
