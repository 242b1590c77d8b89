/*
 * Serves directory file sources from the local disk, treating folders as containers and disk files
 * as files, with full paths as ids. Operations on a container go through asDirectory, which throws
 * NotSupportedException for a container of another kind. New files are written through a creation
 * handle that writes nothing until Persist is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.WebApps.FileSource.Directory
{
    /// <summary>
    /// Serves <see cref="DirectoryFileSource"/>s from the local disk.
    /// </summary>
    public class DirectoryFileSourceService : IFileSourceService
    {
        private readonly ILogger _logger = Log.ForContext<DirectoryFileSourceService>();

        public IContainer ResolveStructure(IFileSource source)
        {
            if (!(source is DirectoryFileSource directorySource))
            {
                throw new NotSupportedException($"File source {source?.GetType().Name} is not a directory");
            }

            return new DirectoryContainer(new DirectoryInfo(directorySource.Path));
        }

        public IEnumerable<IFileSourceEntity> GetContainerChildren(IContainer container, string[] excludedExtensions)
        {
            // A folder that does not exist yields no children rather than an error. This check
            // runs before the type check, so a missing container of another kind also yields
            // nothing.
            if (!container.Exists)
            {
                return Enumerable.Empty<IFileSourceEntity>();
            }

            var directory = asDirectory(container).Directory;
            // Extensions are normalised to a leading dot and compared ignoring case, to match
            // FileInfo.Extension: "JPG", ".jpg" and "jpg" all exclude photo.jpg.
            var excluded = new HashSet<string>((excludedExtensions ?? new string[0]).Select(e => "." + e.TrimStart('.')),
                StringComparer.OrdinalIgnoreCase);

            // Sub-folders come first, then files, and only files are filtered. The list is built
            // at once, so the disk is read here rather than when the caller enumerates.
            return directory.EnumerateDirectories()
                .Select(d => (IFileSourceEntity) new DirectoryContainer(d))
                .Concat(directory.EnumerateFiles()
                    .Where(f => !excluded.Contains(f.Extension))
                    .Select(f => new DirectoryFile(f)))
                .ToList();
        }

        public IContainer CreateContainer(IContainer container)
        {
            var directory = asDirectory(container).Directory;
            _logger.Debug("Creating directory {path}", directory.FullName);
            directory.Create();
            // DirectoryInfo.Create does nothing when the folder already exists, and the same
            // container is returned.
            return container;
        }

        public IContainer CreateContainer(IContainer parent, string name)
        {
            var directory = asDirectory(parent).Directory.CreateSubdirectory(name);
            _logger.Debug("Created directory {path}", directory.FullName);
            return new DirectoryContainer(directory);
        }

        public IFileCreationHandle CreateFile(IContainer container, string name)
        {
            return new DirectoryFileCreationHandle(new FileInfo(Path.Combine(asDirectory(container).Directory.FullName, name)));
        }

        public async Task ReadFile(IFile file, Stream output)
        {
            // The file id is used directly as a path, which holds for DirectoryFile because its id
            // is its full path.
            using (var input = new FileStream(file.Id, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                await input.CopyToAsync(output);
            }
        }

        private static DirectoryContainer asDirectory(IContainer container)
        {
            return container as DirectoryContainer
                   ?? throw new NotSupportedException($"Container {container?.GetType().Name} is not a directory");
        }
    }
}
