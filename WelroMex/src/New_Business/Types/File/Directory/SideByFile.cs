/*
 * Loads an XML side file and exposes its file info, history and metadata, all read once in the
 * constructor. The file must exist and have the exact extension ".xml", otherwise construction
 * throws. Each part is read from under the EWA-File root element. If the FileInfo or MetaData
 * child is missing, that part is null; if the root is missing, reading the history throws.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Xml.Linq;

    using PriraTor.WebApps.Core.Metadata;

    using JetBrains.Annotations;

    using New_Business.Metadata;
    using New_Business.Metadata.Values;

    using New_Core.Interfaces.Types.Files.History;

    using Types.History;

    internal class SideByFile
    {
        private readonly FileInfo _file;

        public SideByFile([NotNull] string path)
            : this(new FileInfo(path))
        { }

        public SideByFile([NotNull] FileInfo file)
        {
            this._file = file;
            // The comparison is case-sensitive, so a file ending in ".XML" is rejected.
            if (!file.Exists || file.Extension != ".xml")
            {
                throw new ArgumentException("Requested file does not exist, or is not of the proper format", nameof(file));
            }

            XDocument rootNode;
            // The stream is closed once loading finishes, so the file is not kept open for the
            // object's lifetime.
            using (var stream = file.OpenRead())
            {
                rootNode = XDocument.Load(stream);
            }

            // Element on a document matches only the root element, so this is null unless the root
            // is named EWA-File.
            var sideByRootNode = rootNode.Element("EWA-File");

            this.FileInfo = this.GetFileInfo(sideByRootNode);

            // Passes the root element itself, so Event elements must sit directly under EWA-File.
            // A null root throws here. The returned sequence is lazy and re-parses the events each
            // time History is enumerated.
            this.History = DirectoryFileXmlHistorySourceService.GetHistory(sideByRootNode);

            this.Metadata = this.GetMetadata(sideByRootNode);
            var isNull = this.History.Any(h => h == null);
        }

        private IMetadataCollection GetMetadata(XContainer rootNode)
        {
            var source = rootNode?.Element("MetaData");
            return source != null
                ? new MetadataCollection()
                {
                    Values = source.Elements().Select(GetMetadataNodeValue).ToList()
                }
                : null;
        }

        /// <summary>
        /// Elements marked as grid fields become grid items, and each GridRow child becomes a row;
        /// the method recurses, so a column can itself be a grid. Every other element becomes a
        /// single item holding its text. Id and name both come from the element's local name. Rows
        /// and columns are lazy and are rebuilt on each enumeration.
        /// </summary>
        private IMetaDataItem GetMetadataNodeValue(XElement arg)
        {
            // Only the exact string "true" counts; "True" produces a single item.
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

            // Value is the concatenated text of all descendants, so nested elements without the
            // grid marker are flattened into one string.
            return new SingleMetadataItem
            {
                Id = arg.Name.LocalName,
                Name = arg.Name.LocalName,
                Value = arg.Value
            };

        }

        private IFileInfo GetFileInfo(XContainer rootNode)
        {
            var element = rootNode?.Element("FileInfo");
            return element != null
                ? new XmlFileInfo(element)
                : null;
        }

        public IEnumerable<IHistoryNode<IHistoryEvent>> History { get; }

        public IMetadataCollection Metadata { get; }

        public IFileInfo FileInfo { get; }

        private bool Readable() => this._file.Exists;

        private bool Writable() => this._file.Exists && !this._file.IsReadOnly;
    }
}
