using System;
using System.IO;

namespace PriraTor.WebApps.Files
{
    /// <summary>
    /// Temporary content that lives until the handle is disposed.
    /// </summary>
    public interface ITemporaryFileHandle : IDisposable
    {
        Stream Open();
    }
}
