using System;
using System.Collections.Generic;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// A bundle kept by the file storage, known by its id.
    /// </summary>
    public interface IFile : IBundle
    {
        Guid Id { get; }

        /// <summary>
        /// Appends to the file's history; written with the index.
        /// </summary>
        void AddHistory(IEnumerable<IHistoryEvent> events);
    }
}
