using System;
using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// A file being written to a file source: fill or replace <see cref="Data"/>, then
    /// <see cref="Persist"/> it. Disposing releases the data.
    /// </summary>
    public interface IFileCreationHandle : IDisposable
    {
        Stream Data { get; set; }

        Task Persist();
    }
}
