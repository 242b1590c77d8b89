/*
 * Converts between info.xml and BundleInfo, reading only the Id element.
 */
using System.IO;
using System.Xml.Linq;
using PriraTor.WebApps.Bundle;

namespace PriraTor.WebApps.FileManagement.Bundle
{
    /// <summary>
    /// Reads and writes the info.xml of a bundle archive: &lt;BundleInfo&gt;&lt;Id&gt;...&lt;/Id&gt;&lt;/BundleInfo&gt;.
    /// </summary>
    public class XmlBundleInfoReader
    {
        public IBundleInfo Read(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            // Id is null when the root has no Id element.
            return new BundleInfo { Id = root?.Element("Id")?.Value };
        }

        public void Write(IBundleInfo info, Stream stream)
        {
            // A null Id writes an empty Id element, which reads back as "".
            new XDocument(new XElement("BundleInfo", new XElement("Id", info.Id))).Save(stream);
        }
    }
}
