/*
 * Read-only projection of an indexed item that ties together its metadata, files, size, thumbnail,
 * processing state and history. It references its pre-processors and processors as well as the
 * IQueue that contains it.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using WelroMex.Pages.RIA.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Shared.Thumbnail;
using PriraTor.WebApps.Metadata;

namespace WelroMex.Application.Projections.Pages.Indexing
{
    internal interface IItem
    {
        Guid Id { get; }
        string Name { get; }
        IMetadataCollection Metadata { get; }
        IProcessingStatus Processing { get; }
        IHistory History { get; }
        Instant Added { get; }
        long Size { get; }
        IThumbnail Thumbnail { get; }
        IEnumerable<IItemFile> Files { get; }
        ItemStatus Status { get; }
        IEnumerable<IPreProcessor> PreProcessors { get; }
        IEnumerable<IProcessor> Processors { get; }
        /// <summary>
        /// IQueue exposes Items as IItem, so queue and item reference each other.
        /// </summary>
        IQueue Queue { get; }
    }
}
