/*
 * Represents a form bundle stored as a zip archive, with info.xml, metadata.xml and history.xml
 * entries plus artefact and attachment collections. The constructor wraps the stream in an archive
 * proxy, then either reads the three XML entries (Open) or runs Initialize (Create). Only after
 * that does it bind the two collections, which read or create their own index entries in the same
 * archive. Flush writes the three parts back through their readers, and Dispose flushes before
 * closing the archive. Create and Open wire up the XML readers themselves.
 */
using System;
using System.IO;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Business.System.Proxies.Zip;
using WelroMex.New_Business.Types.Form.Bundle.Data.Xml;
using WelroMex.New_Business.Types.Readers;
using Serilog;
using Serilog.Events;

namespace WelroMex.New_Business.Types.Form.Bundle.Containers.Zip
{
    public partial class ZipBundle : IBundle
    {
        private IArchiveProxy _zip;

        /// <summary>
        /// The stream the archive was opened on; when the caller passes null, this is a new
        /// MemoryStream.
        /// </summary>
        internal Stream Stream { get; }
        private readonly ITypeReader<IBundleInfo> _infoReader;
        private readonly ITypeReader<IMetadataCollection> _metadataReader;
        private readonly ITypeReader<IHistory> _historyReader;
        private readonly ZipArtefactCollection.Factory _artefactFactory;
        private readonly IArchiveProxyFactory _archiveProxyFactory;
        private readonly ILogger _logger;
        private readonly ZipAttachmentCollection.Factory _attachmentCollection;

        public enum Mode
        {
            Open,
            Create
        }

        public delegate ZipBundle Factory(Stream stream, Mode mode);

        public ZipBundle(Stream stream, Mode mode, IArchiveProxyFactory archiveProxyFactory, 
            ITypeReader<IBundleInfo> infoReader,
            ITypeReader<IMetadataCollection> metadataReader,
            ITypeReader<IHistory> historyReader,
            ZipAttachmentCollection.Factory attachmentCollection, 
            ZipArtefactCollection.Factory artefactFactory, ILogger logger)
        {
            _archiveProxyFactory = archiveProxyFactory;
            _logger = logger;
            _infoReader = infoReader;
            _metadataReader = metadataReader;
            _historyReader = historyReader;
            _attachmentCollection = attachmentCollection;
            _artefactFactory = artefactFactory;

            Stream = stream ?? new MemoryStream();
            _zip = archiveProxyFactory.Open(Stream);

            _logger.Debug($"Mode set to {mode:G}");

            switch (mode)
            {
                case Mode.Open:
                    Read();
                    break;
                case Mode.Create:
                    Initialize();
                    break;
                default:
                    // Reached only for values cast to Mode that are neither Open nor Create.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, $"Mode {mode:G} is not recognised");
            }
            // Bound after Read or Initialize; each collection then reads or creates its own index
            // entry in the same archive.
            BindCollections();
        }

        private void BindCollections()
        {
            Artefacts = _artefactFactory.Invoke(_zip);
            Attachments = _attachmentCollection.Invoke(_zip);
        }

        private void Read()
        {
            // Each part is read from its own entry, and its stream is disposed before the next one
            // is opened.
            using (var infoStream = _zip.GetEntry("info.xml").Open())
            {
                _logger.Verbose("Reading in via {streamType}", infoStream.GetType(), _infoReader.GetType());
                Info = _infoReader.Read(infoStream);
            }

            _logger.Debug($"Reading in metadata.xml");
            using (var metadataStream = _zip.GetEntry("metadata.xml").Open())
            {
                _logger.Verbose("Reading in via {streamType}", metadataStream.GetType(), _infoReader.GetType());
                Metadata = _metadataReader.Read(metadataStream);
            }

            _logger.Debug($"Reading in history.xml");
            using (var historyStream = _zip.GetEntry("history.xml").Open())
            {
                _logger.Verbose("Reading in via {streamType}", historyStream.GetType(), _infoReader.GetType());
                History = _historyReader.Read(historyStream);
            }
        }

        public IAttachmentCollection Attachments { get; private set; }
        public IArtefactCollection Artefacts { get; private set; }
        /// <summary>
        /// Unlike the other parts, Metadata can be replaced by callers; Flush writes whatever is
        /// set here.
        /// </summary>
        public IMetadataCollection Metadata { get; set; }
        public IHistory History { get; private set; }
        public IBundleInfo Info { get; private set; }

        public void Dispose()
        {
            // Flushing first persists info, metadata and history into the archive before the proxy
            // is disposed.
            Flush();
            _zip?.Dispose();
        }

        public void Flush()
        {
            // Each part is written to its existing entry; the artefact and attachment indexes are
            // not written here, because their collections have their own Flush.
            using (var infoStream = _zip.GetEntry("info.xml").Open())
            {
                _infoReader.Write(Info, infoStream);
            }

            using (var metadataStream = _zip.GetEntry("metadata.xml").Open())
            {
                _metadataReader.Write(Metadata, metadataStream);
            }

            using (var historyStream = _zip.GetEntry("history.xml").Open())
            {
                _historyReader.Write(History, historyStream);
            }
        }

        /// <summary>
        /// Wires the concrete XML readers and collection factories by hand; a null logger falls
        /// back to Serilog's Log.Logger.
        /// </summary>
        private static ZipBundle StaticFactory(Stream stream, Mode mode, ILogger logger = null)
        {
            return new ZipBundle(
                stream, 
                mode, 
                new ArchiveProxyFactory(), 
                new XmlBundleInfoReader(),
                new XmlMetadataReader(), 
                new XmlHistoryReader(),
                zip => new ZipAttachmentCollection(zip, new XmlAttachmentIndexReader()),
                archive => new ZipArtefactCollection(archive, new XmlArtefactIndexReader()),
                logger ?? Log.Logger);
        }

        /// <summary>
        /// Builds a new bundle on the stream, or on a fresh MemoryStream when stream is null.
        /// </summary>
        public static ZipBundle Create(Stream stream, ILogger logger = null)
        {
            return StaticFactory(stream, Mode.Create, logger);
        }

        /// <summary>
        /// Reads an existing bundle, so the archive must already hold info.xml, metadata.xml and
        /// history.xml.
        /// </summary>
        public static ZipBundle Open(Stream stream, ILogger logger = null) 
        {
            return StaticFactory(stream, Mode.Open, logger);
        }
    }
}
