/*
 * Maps node ids to files and folders under an observee's folder on the injected file system. Each
 * call decodes the id with toRelative and turns it into a full path with toPath, which resolves
 * the folder and refuses paths outside it. It then reads details through getDirectory or getFile,
 * which throw when the entry is missing. Ids handed back are built by toId from the same relative
 * path, so they decode to that path on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Util.Encoding;

namespace PriraTor.WebApps.Monitoring.Query.Directory
{
    /// <summary>
    /// Browses a watched folder. A node's id is its path below the folder ("a/b.pdf") in URL token
    /// Base64, so it can travel in a route; the folder itself has the empty id. Paths that lead
    /// out of the folder are refused.
    /// </summary>
    public class DirectoryQueryService : ObserveeQueryService<DirectoryObservee>
    {
        private readonly IFileSystem _fileSystem;
        private readonly IPathResolverHelper _paths;
        /// <summary>
        /// Built here rather than injected, and used only for the Base64 conversion of ids.
        /// </summary>
        private readonly EncodingHelper _encoding = new EncodingHelper();

        public DirectoryQueryService(IFileSystem fileSystem, IPathResolverHelper paths)
        {
            _fileSystem = fileSystem;
            _paths = paths;
        }

        protected override Task<INodeSummary> GetNode(DirectoryObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            var relative = toRelative(nodeId);
            var path = toPath(observee, relative);

            // Folders are checked first; anything else must be an existing file, or getFile throws
            // FileNotFoundException.
            if (_fileSystem.Directory.Exists(path))
            {
                var directory = _fileSystem.DirectoryInfo.FromDirectoryName(path);
                // The root shows the observee's name instead of the folder's own name. Items
                // counts the direct entries, files and folders together.
                return Task.FromResult<INodeSummary>(new Node
                {
                    Id = toId(relative),
                    Name = relative.Length == 0 ? observee.Name : directory.Name,
                    Modified = new DateTimeOffset(directory.LastWriteTimeUtc),
                    Items = directory.EnumerateFileSystemInfos().Count()
                });
            }

            var file = getFile(path, nodeId);
            return Task.FromResult<INodeSummary>(new Node
            {
                Id = toId(relative),
                Name = file.Name,
                Modified = new DateTimeOffset(file.LastWriteTimeUtc)
            });
        }

        protected override Task<IEnumerable<INodeChild>> GetNodeChildren(DirectoryObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            var relative = toRelative(nodeId);
            var directory = getDirectory(toPath(observee, relative), nodeId);

            // Folders and files are each sorted by name ignoring case, with folders first. Each
            // folder's Children is counted by enumerating that folder.
            var folders = directory.EnumerateDirectories()
                .OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                .Select(d => new NodeChild
                {
                    Id = toId(join(relative, d.Name)),
                    Name = d.Name,
                    Type = NodeChild.DirectoryType,
                    Modified = new DateTimeOffset(d.LastWriteTimeUtc),
                    Children = d.EnumerateFileSystemInfos().Count()
                });

            var files = directory.EnumerateFiles()
                .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                .Select(f => new NodeChild
                {
                    Id = toId(join(relative, f.Name)),
                    Name = f.Name,
                    Type = NodeChild.FileType,
                    Modified = new DateTimeOffset(f.LastWriteTimeUtc)
                });

            // ToList makes the folder listing happen inside this call rather than later, when the
            // caller iterates.
            return Task.FromResult<IEnumerable<INodeChild>>(folders.Concat<INodeChild>(files).ToList());
        }

        protected override Task<IEnumerable<INodeChild>> GetParents(DirectoryObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            // For "a/b/c.pdf" the segments are a, b and c.pdf; the root gives no segments and so
            // no parents.
            var segments = toRelative(nodeId).Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            var parents = new List<INodeChild>();

            // Take(depth) stops before the last segment, so for "a/b/c.pdf" the parents are "",
            // "a" and "a/b", root first.
            for (var depth = 0; depth < segments.Length; depth++)
            {
                var relative = string.Join("/", segments.Take(depth));
                // Each parent must be an existing folder. The error message carries the requested
                // node id, not the parent's.
                var directory = getDirectory(toPath(observee, relative), nodeId);
                parents.Add(new NodeChild
                {
                    Id = toId(relative),
                    Name = depth == 0 ? observee.Name : directory.Name,
                    Type = NodeChild.DirectoryType,
                    Modified = new DateTimeOffset(directory.LastWriteTimeUtc),
                    Children = directory.EnumerateFileSystemInfos().Count()
                });
            }

            return Task.FromResult<IEnumerable<INodeChild>>(parents);
        }

        protected override void ReadFileNodeData(DirectoryObservee observee, string fileId, Stream target)
        {
            var file = getFile(toPath(observee, toRelative(fileId)), fileId);
            // Only the file stream is disposed; the target stays open for the caller.
            using (var source = file.OpenRead())
            {
                source.CopyTo(target);
            }
        }

        private string toRelative(string nodeId)
        {
            // Backslashes become slashes and outer slashes are trimmed, so a decoded "\a\b\"
            // becomes "a/b". A null or empty id means the root.
            return string.IsNullOrEmpty(nodeId)
                ? string.Empty
                : _encoding.FromBase64(nodeId).Replace('\\', '/').Trim('/');
        }

        private string toId(string relative)
        {
            // The root always gets the empty id, whether it was asked for as null or empty.
            return relative.Length == 0 ? string.Empty : _encoding.ToBase64(relative);
        }

        private static string join(string relative, string name)
        {
            return relative.Length == 0 ? name : relative + "/" + name;
        }

        private string toPath(DirectoryObservee observee, string relative)
        {
            // A path starting with "~" is resolved through the path helper first. Trailing
            // separators are trimmed so that root plus one separator is the prefix checked below.
            var root = _fileSystem.Path.GetFullPath(observee.Path.StartsWith("~") ? _paths.Resolve(observee.Path) : observee.Path)
                .TrimEnd(_fileSystem.Path.DirectorySeparatorChar, _fileSystem.Path.AltDirectorySeparatorChar);

            if (relative.Length == 0)
            {
                return root;
            }

            // GetFullPath collapses ".." segments, so "../x" ends up outside root and fails the
            // prefix check. The separator after root keeps a sibling such as root + "2" from
            // passing.
            var path = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(root, relative.Replace('/', _fileSystem.Path.DirectorySeparatorChar)));
            if (!path.StartsWith(root + _fileSystem.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The node is not inside the watched folder");
            }

            return path;
        }

        private IDirectoryInfo getDirectory(string path, string nodeId)
        {
            if (!_fileSystem.Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"Folder node '{nodeId}' could not be found");
            }

            return _fileSystem.DirectoryInfo.FromDirectoryName(path);
        }

        private IFileInfo getFile(string path, string nodeId)
        {
            if (!_fileSystem.File.Exists(path))
            {
                throw new FileNotFoundException($"File node '{nodeId}' could not be found");
            }

            return _fileSystem.FileInfo.FromFileName(path);
        }
    }
}
