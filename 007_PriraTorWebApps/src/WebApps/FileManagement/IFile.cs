using System;
using PriraTor.WebApps.Bundle;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// A bundle kept by the file storage, known by its id.
    /// </summary>
    public interface IFile : IBundle
    {
        Guid Id { get; }
    }
}
