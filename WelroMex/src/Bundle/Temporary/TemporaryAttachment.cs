/*
 * Exposes a temporary file handle as a read-only attachment with the given info, and disposes the
 * handle along with itself.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Files;

namespace WelroMex.Bundle.Temporary
{
    internal class TemporaryAttachment : IAttachment, IDisposable
    {
        private readonly ITemporaryFileHandle _handle;

        public TemporaryAttachment(IAttachmentInfo info, ITemporaryFileHandle handle)
        {
            _handle = handle;
            Info = info;
        }

        public IAttachmentInfo Info { get; }

        public Stream Open()
        {
            return _handle.Open();
        }

        public Task OverwriteFrom(Stream stream)
        {
            // Content cannot be replaced through this attachment; only Open reads it.
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // A null handle is tolerated, so Dispose never throws on it.
            _handle?.Dispose();
        }
    }
}
