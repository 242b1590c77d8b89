/*
 * Creates an empty file for a test and deletes it on disposal unless asked to keep it. The
 * constructor picks the path, creates the file and logs it, and Path exposes the full name for the
 * object's lifetime.
 */
using System;
using System.IO;
using Serilog;

namespace PriraTor.Libraries.Testing.Serilog.XunitSink.Filesystem
{
    public class TemporaryFile : IDisposable
    {
        private readonly bool _shouldDelete;
        private readonly FileInfo _file;
        /// <summary>
        /// Captured once at construction, so a later reassignment of Log.Logger does not change
        /// where this instance logs.
        /// </summary>
        private readonly ILogger _logger = Log.Logger;

        public TemporaryFile(bool shouldDelete = true, string extension =  null, string name = null)
        {
            _shouldDelete = shouldDelete;

            // A given name is used as is and the extension is then ignored; otherwise the path is
            // the temp directory plus a 32-digit hex GUID, with ".tmp" when no extension is given.
            _file = new FileInfo(name ??
                                 System.IO.Path.ChangeExtension(
                                     System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N")),
                                     extension ?? "tmp"));
            // CreateNew throws IOException if the file already exists; disposing the stream at
            // once leaves an empty file on disk.
            _file.Open(FileMode.CreateNew, FileAccess.ReadWrite).Dispose();
            _logger.Information("Created temporary file at {FullName}", _file);
        }

        public void Dispose()
        {
            _logger.Debug("Disposing file");
            if (_shouldDelete && _file.Exists)
            {
                _logger.Debug("File flagged for deletion.");
                try
                {
                    _file.Delete();
                }
                catch (IOException ex)
                {
                    // Only IOException is caught, so other failures such as
                    // UnauthorizedAccessException propagate out of Dispose.
                    _logger.Warning(ex, "Failed to delete file. Left in temp directory for out-of-process cleanup");
                }
            }
        }

        public string Path => _file.FullName;
    }
}
