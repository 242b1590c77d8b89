/*
 * Lets a metadata collection be written to and read from XML by XmlSerializer. WriteXml emits a
 * Metadata element holding one child per item, named by the item's Id and carrying name and type
 * attributes plus the item's own attributes. ReadXml parses that shape back into items.
 * ReadMetadataNode and GetNode both recurse for grid rows, whose columns are items themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Business.Metadata.Values;

namespace WelroMex.New_Business.Commands.Artifacts
{
    public class MetadataXmlSerializerProxy : IXmlSerializable, IMetadataCollection
    {
        public delegate MetadataXmlSerializerProxy Factory(IMetadataCollection collection);

        /// <summary>
        /// This constructor takes the source collection's Values as they are. The parameterless
        /// constructor leaves Values null until ReadXml sets it.
        /// </summary>
        public MetadataXmlSerializerProxy(IMetadataCollection collection)
        {
            Values = collection.Values;
        }

        public MetadataXmlSerializerProxy()
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadSubtree covers the element the serializer is positioned on, so the items are
            // looked up under its Metadata child, the element WriteXml writes. With no Metadata
            // child, items is null and NotImplementedException is thrown.
            var doc = XElement.Load(reader.ReadSubtree());

            var items = doc.Element("Metadata")?.Elements().Select(ReadMetadataNode).ToList();
            if (items == null) throw new NotImplementedException();

            Values = items;

            // Once the subtree has been read, the outer reader sits on the wrapper's end tag.
            // Consuming that tag moves the reader past this element for the serializer.
            reader.ReadEndElement();
        }

        private IMetaDataItem ReadMetadataNode(XElement el)
        {
            // The type attribute picks the item kind and is required. The element name becomes Id,
            // and the name attribute, which may be absent, becomes Name.
            var typeValue = el.Attribute("type")?.Value;
            if (typeValue == null) throw new ArgumentNullException(nameof(el));

            var elementName = el.Name.LocalName;
            var displayName = el.Attribute("name")?.Value;

            // Example: <Title name="Document title" type="single" lang="en">Report</Title> gives a
            // SingleMetadataItem with Id Title, Name Document title, Value Report and one
            // attribute lang=en.
            switch (typeValue)
            {
                case "single":
                    return new SingleMetadataItem
                    {
                        Id = elementName,
                        Name = displayName,
                        Value = el.Value,
                        Attributes = GetAttributes(el)
                    };
                // Each Value child becomes one value carrying its own attributes; other child
                // elements are ignored.
                case "multiple":
                    return new MultipleMetadataItem
                    {
                        Id = elementName,
                        Name = displayName,
                        Values = el.Elements("Value").Select(e => new MultipleMetadataItemValue(e.Value)
                                                                      {
                                                                          Attributes = GetAttributes(e)

                                                                      }).ToArray(),
                        Attributes = GetAttributes(el)

                    };
                // Each Row child becomes a row whose columns are its child elements, read
                // recursively as items. Both selections are LINQ Select calls with no ToList, so
                // the rows and columns are built when they are enumerated.
                case "grid":
                    return new GridMetadataItem
                    {
                        Id = elementName,
                        Name = displayName,
                        Rows = el.Elements("Row").Select(r => new New_Business.Types.File.Directory.GridRowMetadataItemModel
                              {
                                  Columns = r.Elements().Select(ReadMetadataNode)
                              }),
                        Attributes = GetAttributes(el)
                    };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static List<IMetaDataItemAttribute> GetAttributes(XElement el)
        {
            // type and name are left out because GetNode writes them from the item's kind and
            // Name. Keeping them in the list would collide with those attributes on the next
            // write.
            return el.Attributes()
                .Where(attribute =>
                {
                    var attibuteName = attribute.Name.LocalName;
                    if (attibuteName == "type" || attibuteName == "name")
                    {
                        return false;
                    }
                    return true;
                })
                .Select(attribute => new MetaDataItemAttribute(attribute.Name.LocalName, attribute.Value))
                .Cast<IMetaDataItemAttribute>()
                .ToList();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Metadata");
            foreach (var meta in Values)
            {
                WriteMetadataNode(meta, writer);
            }
            writer.WriteEndElement();
        }

        private void WriteMetadataNode(IMetaDataItem value, XmlWriter writer)
        {
            var node = GetNode(value);
            node.WriteTo(writer);
        }

        private XElement GetNode(IMetaDataItem value)
        {
            // The item's Id becomes the element name, so an Id that is not a valid XML name makes
            // XElement throw.
            var element = new XElement(value.Id);
            element.Add(new XAttribute("name", value.Name));
            switch (value)
            {
                case SingleMetadataItem item:
                    element.Add(new XAttribute("type", "single"));
                    element.Value = item.Value ?? string.Empty;
                    break;
                case MultipleMetadataItem item:
                    element.Add(new XAttribute("type", "multiple"));
                    element.Add(item.Values.Select(v => new XElement("Value", v.Value ?? string.Empty, v.Attributes.Select(a => new XAttribute(a.Key, a.Value)))));
                    break;
                case GridMetadataItem item:
                    element.Add(new XAttribute("type", "grid"));
                    element.Add(item.Rows.Select(row => new XElement("Row",
                                                                        row.Columns.Select(GetNode)
                                                                        )));
                    break;
                default:
                    // Items of any other class are written with type unknown, a value that
                    // ReadMetadataNode's switch does not accept.
                    element.Add(new XAttribute("type", "unknown"));
                    break;
            }

            // The item's own attributes are added last, after name and type.
            element.Add(value.Attributes.Select(GetAttribute));

            return element;
        }

        private XAttribute GetAttribute(IMetaDataItemAttribute attribute)
        {
            return new XAttribute(attribute.Key, attribute.Value);
        }

        public IReadOnlyCollection<IMetaDataItem> Values { get; private set; }
    }
}
