/*
 * Converts between the artefact index XML and lists of ArtefactIndexItem, reading with Read and
 * writing with Write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive.Index
{
    /// <summary>
    /// Reads and writes artefacts/index.xml of a bundle archive:
    /// &lt;Artefacts&gt;&lt;Artefact Id="" Name="" Type="" Path=""/&gt;...&lt;/Artefacts&gt;.
    /// </summary>
    public class XmlArtefactIndexReader
    {
        public List<ArtefactIndexItem> Read(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            // Only Artefact elements directly under the root are read; a missing attribute gives
            // null through the string cast.
            return (root?.Elements("Artefact") ?? Enumerable.Empty<XElement>())
                .Select(e => new ArtefactIndexItem
                {
                    Id = (string) e.Attribute("Id"),
                    Name = (string) e.Attribute("Name"),
                    Type = (string) e.Attribute("Type"),
                    Path = (string) e.Attribute("Path")
                })
                .ToList();
        }

        public void Write(IEnumerable<ArtefactIndexItem> index, Stream stream)
        {
            // Null values are written as empty attributes, so a read after a write returns ""
            // rather than null; for example, Type null comes back as Type "".
            new XDocument(new XElement("Artefacts", index.Select(i => new XElement("Artefact",
                new XAttribute("Id", i.Id ?? ""),
                new XAttribute("Name", i.Name ?? ""),
                new XAttribute("Type", i.Type ?? ""),
                new XAttribute("Path", i.Path ?? ""))))).Save(stream);
        }
    }
}
