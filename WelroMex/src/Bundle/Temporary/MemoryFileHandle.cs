/*
 * Provides a temporary file handle kept entirely in memory, owning one memory stream that lives
 * until the handle is disposed.
 */
using System.IO;
using PriraTor.WebApps.Files;

namespace WelroMex.Bundle.Temporary
{
    internal class MemoryFileHandle : ITemporaryFileHandle
    {
        private readonly MemoryStream _stream;

        public MemoryFileHandle()
        {
            _stream = new MemoryStream();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public Stream Open()
        {
            // Each call wraps the same memory stream, so every opened stream shares its contents
            // and position.
            return new BufferedStream(_stream);
        }
    }
}
