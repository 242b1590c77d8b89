/*
 * Keeps upload sessions on disk through an injected file system, finding each page's folders from
 * IUploadTargets and sending "~" paths through the path resolver. Callers open a session with
 * CreateSession, then add, list, read or remove files by the name the browser sent, and end with
 * CommitSession, which delivers the files and deletes the session folder. Every lookup of an
 * existing session goes through findFilesFolder. It gives no folder unless the id is a
 * 32-hex-digit Guid and the session's info file names the same page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using Serilog;

namespace PriraTor.WebApps.App.Upload
{
    /// <summary>
    /// Keeps each session in a folder of its own below the page's sessions folder: "session.json"
    /// names the page and the owner, "files" holds the uploads. Committing moves the files to the
    /// page's completed folder, each preceded by an XML metadata file of the same name with the
    /// extension ".xml", and removes the session.
    /// </summary>
    public class UploadService : IUploadService
    {
        /// <summary>
        /// Used when the target's SessionsDirectory is null or whitespace; it starts with "~", so
        /// the path resolver turns it into a site path.
        /// </summary>
        public const string DefaultSessionsDirectory = "~/App_Data/_internal/uploads/sessions";

        private const string InfoFileName = "session.json";
        private const string FilesFolderName = "files";

        private static readonly XmlSerializer MetadataSerializer = new XmlSerializer(typeof(XmlMetadataProxy));

        private readonly IUploadTargets _targets;
        private readonly IFileSystem _fileSystem;
        private readonly IPathResolverHelper _paths;
        private readonly ILogger _logger = Log.ForContext<UploadService>();

        public UploadService(IUploadTargets targets, IFileSystem fileSystem, IPathResolverHelper paths)
        {
            _targets = targets;
            _fileSystem = fileSystem;
            _paths = paths;
        }

        public Task<UploadSession> CreateSession(string pageId, string owner, bool resume)
        {
            var root = resolve(getTarget(pageId).SessionsDirectory, DefaultSessionsDirectory);

            // On resume, folders without a session.json are skipped because readInfo returns null
            // for them. The newest session by Created with the same page and owner is handed back
            // as is.
            if (resume && _fileSystem.Directory.Exists(root))
            {
                var open = _fileSystem.Directory.EnumerateDirectories(root)
                    .Select(folder => readInfo(folder))
                    .Where(info => info != null && info.PageId == pageId && info.Owner == owner)
                    .OrderByDescending(info => info.Created)
                    .FirstOrDefault();

                if (open != null)
                {
                    return Task.FromResult(open);
                }
            }

            // The "N" format gives 32 hex digits without hyphens, which is the only form
            // findFilesFolder accepts later.
            var session = new UploadSession
            {
                Id = Guid.NewGuid().ToString("N"),
                PageId = pageId,
                Owner = owner,
                Created = DateTime.UtcNow
            };

            var sessionFolder = _fileSystem.Path.Combine(root, session.Id);
            // Creating the files folder creates the session folder too. The session can only be
            // found once session.json is written after it.
            _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(sessionFolder, FilesFolderName));
            _fileSystem.File.WriteAllText(_fileSystem.Path.Combine(sessionFolder, InfoFileName), JsonConvert.SerializeObject(session));

            _logger.Information("Opened upload session {sessionId} on page {pageId} for {owner}", session.Id, pageId, owner);

            return Task.FromResult(session);
        }

        public Task<IEnumerable<IUploadFile>> GetSessionFiles(string pageId, string sessionId)
        {
            var files = findFilesFolder(pageId, sessionId);
            // An unknown session lists as empty here, whereas AddFileToSession and
            // RemoveFileFromSession throw InvalidOperationException through getFilesFolder.
            if (files == null)
            {
                return Task.FromResult(Enumerable.Empty<IUploadFile>());
            }

            return Task.FromResult<IEnumerable<IUploadFile>>(listFiles(files));
        }

        public async Task<IUploadFile> AddFileToSession(string pageId, string sessionId, string name, Stream data, CancellationToken cancellationToken)
        {
            var files = getFilesFolder(pageId, sessionId);
            var fileName = getFileName(name);
            var path = _fileSystem.Path.Combine(files, fileName);

            // File.Create replaces an existing file, so uploading the same name twice keeps only
            // the second content.
            using (var target = _fileSystem.File.Create(path))
            {
                // 81920 is the buffer size Stream.CopyToAsync uses by default.
                await data.CopyToAsync(target, 81920, cancellationToken);
            }

            _logger.Debug("Added {fileName} to upload session {sessionId}", fileName, sessionId);

            return toFile(path);
        }

        public Task<IUploadFile> RemoveFileFromSession(string pageId, string sessionId, string name, CancellationToken cancellationToken)
        {
            var path = getFilePath(pageId, sessionId, name);
            // toFile reads the length from the file on disk, so it must run before the delete.
            var file = toFile(path);
            _fileSystem.File.Delete(path);

            _logger.Debug("Removed {fileName} from upload session {sessionId}", file.Name, sessionId);

            return Task.FromResult(file);
        }

        public Task<(Stream, IUploadFile)?> ReadFileFromSession(string pageId, string sessionId, string name, CancellationToken cancellationToken)
        {
            var files = findFilesFolder(pageId, sessionId);
            // getFileName still throws ArgumentException for an invalid name; only a missing
            // session or file yields null.
            var fileName = getFileName(name);
            var path = files == null ? null : _fileSystem.Path.Combine(files, fileName);

            if (path == null || !_fileSystem.File.Exists(path))
            {
                return Task.FromResult<(Stream, IUploadFile)?>(null);
            }

            // The caller owns the returned stream and must dispose it.
            return Task.FromResult<(Stream, IUploadFile)?>((_fileSystem.File.OpenRead(path), toFile(path)));
        }

        public async Task ReadFileFromSession(string pageId, string sessionId, string name, Stream target, CancellationToken cancellationToken)
        {
            // A missing session throws InvalidOperationException and a missing file throws
            // FileNotFoundException. The target stream is left open.
            using (var source = _fileSystem.File.OpenRead(getFilePath(pageId, sessionId, name)))
            {
                await source.CopyToAsync(target, 81920, cancellationToken);
            }
        }

        public Task<IEnumerable<IUploadFile>> CommitSession(string pageId, string sessionId, IMetadataCollection metadata, CancellationToken cancellationToken)
        {
            var target = getTarget(pageId);
            var files = getFilesFolder(pageId, sessionId);

            if (string.IsNullOrWhiteSpace(target.CompletedDirectory))
            {
                throw new InvalidOperationException($"Upload page {pageId} has no completed directory to deliver to");
            }

            // A null fallback is only reachable with an empty path, which the check above has
            // already ruled out.
            var completed = resolve(target.CompletedDirectory, null);
            _fileSystem.Directory.CreateDirectory(completed);

            var delivered = new List<IUploadFile>();
            foreach (var file in listFiles(files))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // With KeepFileNames, "scan.pdf" becomes "scan_1.pdf" if "scan.pdf" is taken.
                // Otherwise the name is a hyphenated Guid plus ".pdf".
                var destination = target.KeepFileNames
                    ? nextAvailable(completed, file.Name)
                    : _fileSystem.Path.Combine(completed, Guid.NewGuid().ToString() + _fileSystem.Path.GetExtension(file.Name));

                // The metadata is written first, so whatever picks the file up finds it beside it.
                if (metadata != null)
                {
                    // ChangeExtension swaps the extension, so "scan_1.pdf" gets "scan_1.xml". The
                    // same metadata is written for every file of the session.
                    using (var xml = _fileSystem.File.Create(_fileSystem.Path.ChangeExtension(destination, ".xml")))
                    {
                        MetadataSerializer.Serialize(xml, new XmlMetadataProxy(metadata));
                    }
                }

                // If cancellation is thrown partway, the files already moved stay delivered. The
                // session keeps the rest and is not deleted.
                _fileSystem.File.Move(_fileSystem.Path.Combine(files, file.Name), destination);
                delivered.Add(file);

                _logger.Information("Delivered {fileName} of upload session {sessionId} as {destination}", file.Name, sessionId, destination);
            }

            // The parent of the files folder is the session folder. Deleting it recursively
            // removes session.json too, so the session can no longer be found.
            _fileSystem.Directory.Delete(_fileSystem.Path.GetDirectoryName(files), true);

            return Task.FromResult<IEnumerable<IUploadFile>>(delivered);
        }

        private UploadTarget getTarget(string pageId)
        {
            return _targets.For(pageId) ?? throw new InvalidOperationException($"Upload page {pageId} could not be found");
        }

        private string resolve(string path, string fallback)
        {
            path = string.IsNullOrWhiteSpace(path) ? fallback : path;
            // Only paths starting with "~" go through the resolver; any other path is used exactly
            // as configured.
            return path.StartsWith("~") ? _paths.Resolve(path) : path;
        }

        /// <summary>
        /// The files folder of the page's session, or null when there is no such session.
        /// </summary>
        private string findFilesFolder(string pageId, string sessionId)
        {
            // Requiring the exact "N" form means a session id holding separators or ".." is never
            // combined into a path.
            if (!Guid.TryParseExact(sessionId ?? string.Empty, "N", out _))
            {
                return null;
            }

            var folder = _fileSystem.Path.Combine(resolve(getTarget(pageId).SessionsDirectory, DefaultSessionsDirectory), sessionId);
            var info = readInfo(folder);

            // Only the info file is checked; the files folder itself is not tested for existence
            // here.
            return info != null && info.PageId == pageId ? _fileSystem.Path.Combine(folder, FilesFolderName) : null;
        }

        private string getFilesFolder(string pageId, string sessionId)
        {
            return findFilesFolder(pageId, sessionId) ??
                   throw new InvalidOperationException($"Upload session {sessionId} of page {pageId} could not be found");
        }

        private string getFilePath(string pageId, string sessionId, string name)
        {
            // The name is cut to its last segment before combining, so a client path cannot point
            // outside the session's files folder.
            var path = _fileSystem.Path.Combine(getFilesFolder(pageId, sessionId), getFileName(name));
            if (!_fileSystem.File.Exists(path))
            {
                throw new FileNotFoundException($"Upload session {sessionId} has no file {name}", name);
            }

            return path;
        }

        private UploadSession readInfo(string folder)
        {
            var path = _fileSystem.Path.Combine(folder, InfoFileName);
            // A folder without session.json counts as no session. This is how CreateSession skips
            // stray folders.
            return _fileSystem.File.Exists(path)
                ? JsonConvert.DeserializeObject<UploadSession>(_fileSystem.File.ReadAllText(path))
                : null;
        }

        private IEnumerable<IUploadFile> listFiles(string folder)
        {
            // The list is built in full so CommitSession can move files while looping over it.
            // Ordinal case-insensitive order puts "a.txt" before "B.txt".
            return _fileSystem.Directory.EnumerateFiles(folder)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Select(toFile)
                .ToList();
        }

        private IUploadFile toFile(string path)
        {
            // The length is read from disk at the time of the call.
            return new SessionFile(_fileSystem.Path.GetFileName(path), _fileSystem.FileInfo.FromFileName(path).Length);
        }

        /// <summary>
        /// The last segment of a name sent by a browser, which may carry the client's path.
        /// </summary>
        private static string getFileName(string name)
        {
            // "C:\Users\x\scan.pdf" yields "scan.pdf". A name ending in a separator yields an
            // empty segment, which is rejected below.
            var fileName = (name ?? string.Empty).Split('\\', '/').Last();
            if (fileName.Length == 0 || fileName == "." || fileName == ".." ||
                fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException($"'{name}' is not a valid file name", nameof(name));
            }

            return fileName;
        }

        /// <summary>
        /// The name in the folder, or when it or its metadata file is taken, "name_1.ext",
        /// "name_2.ext" and so on.
        /// </summary>
        private string nextAvailable(string folder, string name)
        {
            var stem = _fileSystem.Path.GetFileNameWithoutExtension(name);
            var extension = _fileSystem.Path.GetExtension(name);
            var candidate = _fileSystem.Path.Combine(folder, name);

            // Both the file and its ".xml" partner must be free. For "scan.pdf", an existing
            // "scan.xml" alone is enough to move on to "scan_1.pdf".
            for (var i = 1; _fileSystem.File.Exists(candidate) || _fileSystem.File.Exists(_fileSystem.Path.ChangeExtension(candidate, ".xml")); i++)
            {
                candidate = _fileSystem.Path.Combine(folder, $"{stem}_{i}{extension}");
            }

            return candidate;
        }
    }
}
