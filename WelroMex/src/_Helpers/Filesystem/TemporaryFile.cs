using System.IO;
using Serilog;

namespace WelroMex._Helpers.Filesystem
{
    /// <summary>
    /// Backed by a file that Path.GetTempFileName creates on disk immediately. Dispose deletes it.
    /// </summary>
    internal class TemporaryFile : ITemporaryFile
    {
        private readonly FileInfo _file;
        private readonly ILogger _logger = Log.ForContext<TemporaryFile>();

        public TemporaryFile()
        {
            _file = new FileInfo(Path.GetTempFileName());
        }

        public void Dispose()
        {
            _logger.Debug("Disposing of temporary file object", _file);

            if (!_file.Exists)
            {
                _logger.Debug("File does not exist. No deletion required.");
                return;
            }

            // Only IOException is swallowed; other exceptions, such as
            // UnauthorizedAccessException, propagate.
            try
            {
                _file.Delete();
                _logger.Debug("Removed file {Filename}", _file.FullName);
            }
            catch (IOException ex)
            {
                _logger.Warning(ex, "Failed to remove temporary file. Continuing, for optimistic manual deletion at a later date");
                // Nothing we can do. If we can't delete it, some other process is likely holding
                // a lock on it. Discard the exception and proceed
            }
        }

        /// <summary>
        /// Do not assume the stream is rewound. For best performance, wrap the
        /// stream in a BufferedStream and manually seek to position 0 before copying.
        /// </summary>
        public Stream Open()
        {
            // OpenOrCreate recreates the file if it was deleted. Each call returns a new stream
            // that the caller must dispose.
            return _file.Open(FileMode.OpenOrCreate,FileAccess.ReadWrite);
        }
    }
}
