/*
 * Builds index items that load their data only when it is read. Create wraps an IFile in a private
 * proxy. The proxy's metadata and history delegates call the metadata and history source services
 * with the file cast to DirectoryFile. Nothing is fetched when the item is created. Each read of
 * Metadata, History or Thumbnail calls the service or the file again. Name, Id, Size and Created
 * pass straight through to the wrapped file.
 */
using System;
using System.Drawing;
using System.IO;
using PriraTor.WebApps.Core.Metadata;
using PriraTor.WebApps.FileSource;
using PriraTor.WebApps.FileSource.Directory;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Interfaces.Types.Files.History;
using WelroMex.New_Core.Interfaces.Types.History;
using WelroMex.New_Core.Interfaces.Types.Metadata;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace WelroMex.New_Business.Services
{
    public class IndexingItemFactory : IIndexingItemFactory
    {
        private readonly Serilog.ILogger _logger;
        private readonly IMetadataSourceService<DirectoryFile> _metadataSourceService;
        private readonly IHistorySourceService<DirectoryFile> _historySourceService;

        public IndexingItemFactory(
            Serilog.ILogger logger,
            IMetadataSourceService<DirectoryFile> metadataSourceService,
            IHistorySourceService<DirectoryFile> historySourceService
            )
        {
            _logger = logger;
            _metadataSourceService = metadataSourceService;
            _historySourceService = historySourceService;
        }

        public IIndexingItem Create(
            IFile file, 
            IMetadataSettings metadataSettings = null)
        {
            _logger.Verbose("Creating indexing item for file: {Name}", file.Name);

            // The delegate captures the file, while the settings come from the proxy, which passes
            // its stored metadataSettings on every read of Metadata.
            var proxy = new IndexingItemProxy(file, metadataSettings)
            {
                GetMetadata = settings =>
                    _metadataSourceService.GetMetadataFor(file as DirectoryFile, settings)
            };
            
            // Until this assignment the proxy's default delegate would return null, so History
            // only reaches the history service once this line has run.
            proxy.GetHistory = () =>
                _historySourceService.GetHistoryFor(file as DirectoryFile);

            _logger.Verbose("Successfully created item proxy");
            return proxy;
        }

        /// <summary>
        /// Proxies the container methods and exposes this.
        /// </summary>
        private class IndexingItemProxy : IIndexingItem
        {
            /// <summary>
            /// Container to proxy
            /// </summary>
            readonly IFile _file;

            /// <summary>
            /// Settings used to resolve metadata.
            /// </summary>
            private readonly IMetadataSettings _metadataSettings;

            /// <summary>
            /// These defaults return null rather than throw, so a proxy whose delegates are never
            /// replaced reports no metadata and no history.
            /// </summary>
            public Func<IMetadataSettings, IMetadataCollection> GetMetadata = (_) => null;
            public Func<IHistoryCollection> GetHistory = () => null;
            
            /// <inheritdoc />
            public IndexingItemProxy(IFile file, IMetadataSettings metadataSettings = null)
            {
                _file = file;
                _metadataSettings = metadataSettings;
            }

            /// <summary>
            /// Encodes the file's thumbnail as PNG bytes and returns null when the file has none.
            /// The source image is disposed once it has been encoded.
            /// </summary>
            private Byte[] GetThumbnail()
            {
                using (var image = _file.GetThumbnail())
                {
                    if (image == null) return null;

                    using (var ms = new MemoryStream())
                    {
                        image.Save(ms, ImageFormat.Png);
                        return ms.ToArray();
                    }
                }
            }

            #region Implementation of IIndexingItem

            /// <inheritdoc />
            public string Name => _file.Name;

            /// <inheritdoc />
            public IMetadataCollection Metadata => GetMetadata(_metadataSettings);
            
            /// <summary>
            /// Not cached: every read invokes GetHistory and queries the history service again.
            /// </summary>
            public IHistoryCollection History => GetHistory();

            #endregion

            #region Implementation of IFileSourceEntity

            /// <inheritdoc />
            public string Id => _file.Id;

            /// <inheritdoc />
            public long Size => _file.Size;

            /// <inheritdoc />
            public DateTime Created => _file.Created;

            /// <summary>
            /// Every read calls GetThumbnail, so each access fetches and encodes a fresh PNG byte
            /// array.
            /// </summary>
            public Byte[] Thumbnail => GetThumbnail();

            #endregion
        }
    }
}
