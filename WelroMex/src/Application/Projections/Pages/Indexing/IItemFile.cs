/*
 * A file attached to an item, identified by Guid, whose content Open returns as a Stream.
 */
using System;
using System.IO;

namespace WelroMex.Application.Projections.Pages.Indexing
{
    internal interface IItemFile
    {
        string Type { get; }
        Guid Id { get; }
        string Name { get; }
        Stream Open();
    }
}
