/*
 * A file in indexing with its name, id, size, creation time, metadata, history and thumbnail as
 * raw bytes.
 */
using PriraTor.WebApps.Core.Metadata;

using WelroMex.New_Core.Interfaces.Types.Files.History;
using System;

namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IIndexingItem
    {
        string Name { get; }

        IMetadataCollection Metadata { get; }

        IHistoryCollection History { get; }

        string Id { get; }

        long Size { get; }

        DateTime Created { get; }

        byte[] Thumbnail { get; }
    }
}
