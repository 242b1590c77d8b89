/*
 * Reads metadata for a directory file from the XML file beside it that has the same name with an
 * .xml extension. Only XmlMetadataSettings are accepted. Without a MetadataPath, the items are the
 * children of the MetaData element under the root; with one, they are the elements that XPath
 * expression selects. Each element becomes a single value item, or a grid item built from its
 * GridRow children when it is marked as a grid field.
 */
namespace WelroMex.New_Business.Types.Metadata
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Xml.Linq;
    using global::System.Xml.XPath;

    using PriraTor.WebApps.Core.Metadata;
    using PriraTor.WebApps.FileSource.Directory;

    using New_Core.Interfaces.Types.Metadata;

    using New_Business.Metadata;
    using New_Business.Metadata.Values;

    using File.Directory;

    public class DirectoryXmlMetadataSourceService : New_Core.Interfaces.Types.Metadata.IMetadataSourceService<DirectoryFile>
    {
        public IMetadataCollection GetMetadataFor(DirectoryFile file, IMetadataSettings settings = null)
        {

            // The default null settings also fail this check, so callers must pass
            // XmlMetadataSettings.
            if (!(settings is XmlMetadataSettings xmlMetadataSettings))
            {
                throw new ArgumentException("Metadata settings not supported", nameof(settings));
            }

            var filePath = file.File;
            // Matches file names exactly while listing the directory, so for scan.pdf a file named
            // SCAN.XML is not found.
            var xml = filePath.Directory.GetFiles().FirstOrDefault(f => f.Name == global::System.IO.Path.ChangeExtension(filePath.Name, "xml"));
            if (xml == null)
            {
                return null;
            }

            var doc = XDocument.Load(xml.FullName);
            // An XPath that matches nothing gives an empty collection, while a missing MetaData
            // element on the root path gives null.
            return xmlMetadataSettings.MetadataPath == null
                ? GetMetadataFromRoot(doc.Root ?? throw new InvalidOperationException("No root node for Metadata file"))
                : GetMetadataFromElements(doc.XPathSelectElements(xmlMetadataSettings.MetadataPath));
        }

        private IMetadataCollection GetMetadataFromRoot(XContainer rootNode)
        {
            var source = rootNode?.Element("MetaData");
            return source != null
                ? GetMetadataFromElements(source.Elements())
                : null;
        }

        private IMetadataCollection GetMetadataFromElements(IEnumerable<XElement> elements)
        {
            // ToList builds the top-level items immediately, but grid rows and their columns stay
            // lazy.
            return new MetadataCollection()
            {
                Values = elements.Select(GetMetadataNodeValue).ToList()
            };
        }

        /// <summary>
        /// Same element mapping as SideByFile: grid rows recurse so a column may itself be a grid,
        /// and the exact value "true" marks a grid.
        /// </summary>
        private IMetaDataItem GetMetadataNodeValue(XElement arg)
        {
            if (arg.Attribute("EWAGridField")?.Value == "true")
            {
                return new GridMetadataItem
                {
                    Id = arg.Name.LocalName,
                    Name = arg.Name.LocalName,
                    Rows = arg.Elements("GridRow").Select(e => new GridRowMetadataItemModel
                    {
                        Columns = e.Elements().Select(this.GetMetadataNodeValue)
                    })
                };
            }

            return new SingleMetadataItem
            {
                Id = arg.Name.LocalName,
                Name = arg.Name.LocalName,
                Value = arg.Value
            };

        }
    }
}
