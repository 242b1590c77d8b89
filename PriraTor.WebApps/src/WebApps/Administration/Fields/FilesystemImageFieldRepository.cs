/*
 * Keeps image field images as files in one folder, through an abstract file system. Create makes
 * the folder if needed, writes the MIME file and an empty content file, and returns a new id. Open
 * and GetDetails treat the MIME file as proof that an image exists, so an id without one is not
 * found.
 */
using System;
using System.IO;
using System.IO.Abstractions;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Keeps each image in a folder as two files: {id} (the content) and {id}.mime (its type).
    /// </summary>
    public class FilesystemImageFieldRepository : IImageFieldRepository
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _folder;

        public FilesystemImageFieldRepository(IFileSystem fileSystem, string folder)
        {
            _fileSystem = fileSystem;
            _folder = folder;
        }

        public Guid Create(string mime)
        {
            _fileSystem.Directory.CreateDirectory(_folder);
            var id = Guid.NewGuid();
            _fileSystem.File.WriteAllText(mimePath(id), mime ?? "application/octet-stream");
            _fileSystem.File.WriteAllBytes(contentPath(id), new byte[0]);
            return id;
        }

        public Stream Open(Guid id, bool write)
        {
            if (!_fileSystem.File.Exists(mimePath(id)))
            {
                throw new FileNotFoundException("Image not found", id.ToString("D"));
            }

            // FileMode.Create truncates the content file, so each write replaces the whole image
            // rather than appending to it.
            return write
                ? _fileSystem.File.Open(contentPath(id), FileMode.Create, FileAccess.Write)
                : _fileSystem.File.OpenRead(contentPath(id));
        }

        public ImageFieldDetails GetDetails(Guid id)
        {
            if (!_fileSystem.File.Exists(mimePath(id)))
            {
                return null;
            }

            return new ImageFieldDetails
            {
                Id = id,
                Mime = _fileSystem.File.ReadAllText(mimePath(id))
            };
        }

        /// <summary>
        /// The N format gives 32 hex digits with no hyphens; the MIME file is the same name with
        /// .mime added.
        /// </summary>
        private string contentPath(Guid id) => _fileSystem.Path.Combine(_folder, id.ToString("N"));

        private string mimePath(Guid id) => contentPath(id) + ".mime";
    }
}
