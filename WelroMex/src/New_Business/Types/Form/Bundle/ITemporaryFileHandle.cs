/*
 * A disposable temporary file handle that copies its content to and from streams.
 */
using System;
using System.IO;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    public interface ITemporaryFileHandle : IDisposable
    {
        void WriteTo(Stream stream);

        void ReadFrom(Stream stream);
    }
}
