/*
 * Converts metadata collections to and from XML, both as an IXmlSerializable for XmlSerializer and
 * through static helpers used by the history and metadata readers. ToElement and FromElement
 * recurse through collection, object and grid children, so nesting has no fixed depth. Ids and
 * attribute keys pass through XmlConvert name encoding on write and decoding on read. This lets
 * values that are not legal XML names survive a round trip. Unknown item types fail with
 * NotSupportedException in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Metadata.Serialization.Xml
{
    /// <summary>
    /// XML form of a metadata collection: a "Metadata" element with one child per item, named by
    /// the item id and carrying its kind in "type" ("single", "collection", "object", and the older
    /// "multiple" and "grid"), its display name in "name" and its attributes as XML attributes.
    /// </summary>
    [XmlRoot(RootName)]
    public class XmlMetadataProxy : IXmlSerializable
    {
        public const string RootName = "Metadata";

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the collection starts empty until
        /// ReadXml fills it.
        /// </summary>
        public XmlMetadataProxy()
        {
            Metadata = new MetadataCollection();
        }

        public XmlMetadataProxy(IMetadataCollection metadata)
        {
            Metadata = metadata;
        }

        public IMetadataCollection Metadata { get; private set; }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // XmlSerializer places the reader on the wrapping element. XNode.ReadFrom reads that
            // whole element including its end tag, leaving the reader past it, and the items are
            // that element's children.
            var root = (XElement) XNode.ReadFrom(reader);
            Metadata = ReadCollection(root);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only the items are written, because XmlSerializer writes the Metadata wrapper
            // element itself from the XmlRoot attribute.
            foreach (var item in Metadata)
            {
                ToElement(item).WriteTo(writer);
            }
        }

        internal static IMetadataCollection ReadCollection(XElement root) =>
            new MetadataCollection(root.Elements().Select(FromElement));

        internal static XElement WriteCollection(IEnumerable<IMetaDataItem> metadata) =>
            new XElement(RootName, metadata.Select(ToElement));

        internal static XElement ToElement(IMetaDataItem item)
        {
            // Encoding turns an id that is not a legal XML name into one, so "first name" becomes
            // "first_x0020_name"; FromElement decodes it back.
            var element = new XElement(XmlConvert.EncodeLocalName(item.Id));
            // A null name writes no attribute, and reading a missing attribute gives null back.
            if (item.Name != null)
            {
                element.Add(new XAttribute("name", item.Name));
            }

            switch (item)
            {
                case SingleMetadataItem single:
                    element.Add(new XAttribute("type", "single"));
                    // A null value is written as empty text and so reads back as an empty string,
                    // not null.
                    element.Value = single.Value ?? string.Empty;
                    break;
                case CollectionMetadataItem collection:
                    element.Add(new XAttribute("type", "collection"), collection.Select(ToElement));
                    break;
                case ObjectMetadataItem obj:
                    element.Add(new XAttribute("type", "object"), obj.Select(ToElement));
                    break;
                case MultipleMetadataItem multiple:
                    element.Add(new XAttribute("type", "multiple"),
                        multiple.Values.Select(v => new XElement("Value", v.Value ?? string.Empty, ToAttributes(v.Attributes))));
                    break;
                case GridMetadataItem grid:
                    element.Add(new XAttribute("type", "grid"),
                        grid.Rows.Select(r => new XElement("Row", ToAttributes(r.Attributes), r.Columns.Select(ToElement))));
                    break;
                default:
                    throw new NotSupportedException($"Metadata type {item.GetType().FullName} cannot be written as XML");
            }

            element.Add(ToAttributes(item.Attributes));
            return element;
        }

        internal static IMetaDataItem FromElement(XElement element)
        {
            var id = XmlConvert.DecodeName(element.Name.LocalName);
            var type = element.Attribute("type")?.Value;
            MetadataItemBase item;
            switch (type)
            {
                case "single":
                // An element with no type and no child elements is read as a single value. One
                // with children but no type falls to the error below.
                case null when !element.HasElements:
                    item = new SingleMetadataItem(id, element.Value);
                    break;
                case "collection":
                    // Each child is read with FromElement, so its own type attribute decides its
                    // kind.
                    item = new CollectionMetadataItem(id, element.Elements().Select(FromElement));
                    break;
                case "object":
                    var obj = new ObjectMetadataItem(id);
                    foreach (var child in element.Elements())
                    {
                        obj.Add(FromElement(child));
                    }

                    item = obj;
                    break;
                case "multiple":
                    // Older multiple items are rebuilt from their Value children, and each value's
                    // XML attributes become that value's attributes.
                    item = new MultipleMetadataItem(id)
                    {
                        Values = element.Elements("Value")
                            .Select(v => new MultipleMetadataValue(v.Value) {Attributes = FromAttributes(v)})
                            .ToList()
                    };
                    break;
                case "grid":
                    // Each Row child gives a row whose XML attributes become row attributes and
                    // whose child elements are read as column items.
                    item = new GridMetadataItem(id)
                    {
                        Rows = element.Elements("Row")
                            .Select(r => new GridMetadataRow {Attributes = FromAttributes(r), Columns = r.Elements().Select(FromElement).ToList()})
                            .ToList()
                    };
                    break;
                default:
                    throw new NotSupportedException($"Metadata element {element.Name} has unknown type \"{type}\"");
            }

            item.Name = element.Attribute("name")?.Value;
            // Type and name are structural and excluded here, so only the item's own attributes
            // are kept.
            item.Attributes = FromAttributes(element, "type", "name");
            return item;
        }

        private static IEnumerable<XAttribute> ToAttributes(IEnumerable<IMetaDataItemAttribute> attributes) =>
            (attributes ?? Enumerable.Empty<IMetaDataItemAttribute>())
            .Select(a => new XAttribute(XmlConvert.EncodeLocalName(a.Key), a.Value ?? string.Empty));

        private static ICollection<IMetaDataItemAttribute> FromAttributes(XElement element, params string[] reserved) =>
            element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration && !reserved.Contains(a.Name.LocalName))
                .Select(a => (IMetaDataItemAttribute) new MetaDataItemAttribute(XmlConvert.DecodeName(a.Name.LocalName), a.Value))
                .ToList();
    }
}
