/*
 * A disposable temporary file that opens as a Stream, and a factory that creates one.
 */
using System;
using System.IO;

namespace WelroMex._Helpers.Filesystem
{
    public interface ITemporaryFile : IDisposable
    {
        Stream Open();
    }

    public interface ITemporaryFileFactory
    {
        ITemporaryFile Create();
    }
}
