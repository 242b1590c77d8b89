using System;
using System.IO;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// A disposable handle that gives out a stream for the created file, which can be read, written
    /// and sought.
    /// </summary>
    public interface IBundleFileCreationHandle : IDisposable
    {
        /// <summary>
        /// Gets access to a stream that will be used to backup the created file
        /// </summary>
        /// <returns>A <see cref="Stream"/> that can be written, read from and seek within</returns>
        Stream GetWritableStream();
    }
  
}
