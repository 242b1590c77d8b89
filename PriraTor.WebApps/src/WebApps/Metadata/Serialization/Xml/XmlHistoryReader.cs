using System.IO;
using System.Linq;
using System.Xml.Linq;
using NodaTime;
using NodaTime.Text;

namespace PriraTor.WebApps.Metadata.Serialization.Xml
{
    /// <summary>
    /// Reads and writes history as a "History" element holding one "Event" element per event, with
    /// type, user and timestamp (ISO 8601, UTC) attributes and the event metadata as a child
    /// "Metadata" element.
    /// </summary>
    public class XmlHistoryReader
    {
        public IHistory Read(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            return new HistoryEventCollection(root.Elements("Event").Select(e => (IHistoryEvent) new HistoryEntry(
                e.Attribute("type")?.Value,
                e.Attribute("user")?.Value,
                InstantPattern.ExtendedIso.Parse(e.Attribute("timestamp")?.Value ?? string.Empty).GetValueOrThrow(),
                e.Element(XmlMetadataProxy.RootName) is XElement metadata ? XmlMetadataProxy.ReadCollection(metadata) : null)));
        }

        public void Write(IHistory input, Stream stream)
        {
            var root = new XElement("History", input.Select(e => new XElement("Event",
                new XAttribute("type", e.Type ?? string.Empty),
                new XAttribute("user", e.User ?? string.Empty),
                new XAttribute("timestamp", InstantPattern.ExtendedIso.Format(e.Timestamp)),
                XmlMetadataProxy.WriteCollection(e.Metadata ?? Enumerable.Empty<IMetaDataItem>()))));
            new XDocument(root).Save(stream);
        }
    }
}
