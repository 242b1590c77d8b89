using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.SDK.FileManagement.Bundle;
using Serilog;

namespace PriraTor.WebApps.FileManagement.ThumbnailGenerator
{
    /// <summary>
    /// Collects the files that need a thumbnail and renders them when run: an image subject is
    /// scaled to fit 256 pixels and stored as a PNG thumbnail artefact of its file. Subjects of
    /// other kinds have no renderer here and are skipped. Hold one instance for the application,
    /// so that what is enqueued is seen by the run.
    /// </summary>
    public class ThumbnailDispatcher
    {
        private const int ThumbnailEdge = 256;
        private const string ThumbnailName = "thumbnail.png";

        private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        private readonly Func<IFileStorageRepository> _repositoryFactory;
        private readonly ConcurrentQueue<Guid> _queue = new ConcurrentQueue<Guid>();
        private readonly ConcurrentDictionary<Guid, bool> _pending = new ConcurrentDictionary<Guid, bool>();
        private readonly ILogger _logger = Log.ForContext<ThumbnailDispatcher>();

        public ThumbnailDispatcher(Func<IFileStorageRepository> repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// A file already waiting is not added twice.
        /// </summary>
        public void Enqueue(Guid fileId)
        {
            if (_pending.TryAdd(fileId, true))
            {
                _queue.Enqueue(fileId);
            }
        }

        /// <summary>
        /// Renders the waiting files one by one until none is left.
        /// </summary>
        public async Task Run(CancellationToken cancellationToken)
        {
            while (_queue.TryDequeue(out var fileId))
            {
                _pending.TryRemove(fileId, out _);
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    await render(fileId);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    _logger.Warning(ex, "Failed to render thumbnail for {fileId}", fileId);
                }
            }
        }

        private async Task render(Guid fileId)
        {
            var repository = _repositoryFactory();
            var file = repository.Get(fileId) as StoredFile;

            if (file == null || !file.Subject.Exists)
            {
                _logger.Debug("File {fileId} has no subject to render", fileId);
                return;
            }

            if (file.Artefacts.Any(a => a.Info.Type == FileManagementTds.Constants.ArtefactTypes.Thumbnail))
            {
                _logger.Debug("File {fileId} already has a thumbnail", fileId);
                return;
            }

            if (!ImageExtensions.Contains(Path.GetExtension(file.Subject.Name ?? "").ToLowerInvariant()))
            {
                _logger.Debug("No thumbnail renderer for {name} of file {fileId}", file.Subject.Name, fileId);
                return;
            }

            using (var thumbnail = new MemoryStream())
            {
                using (var subject = file.Subject.File.Open())
                using (var image = Image.FromStream(subject))
                {
                    var scale = Math.Min(1d, (double) ThumbnailEdge / Math.Max(image.Width, image.Height));
                    using (var scaled = new Bitmap(image, Math.Max(1, (int) (image.Width * scale)), Math.Max(1, (int) (image.Height * scale))))
                    {
                        scaled.Save(thumbnail, ImageFormat.Png);
                    }
                }

                thumbnail.Position = 0;
                await file.AddArtefact(ThumbnailName, FileManagementTds.Constants.ArtefactTypes.Thumbnail, thumbnail);
            }

            await repository.Commit();
            _logger.Debug("Rendered thumbnail for {fileId}", fileId);
        }
    }
}
