/*
 * Read-only queue view with its items, a display name and a Guid TypeId alongside its own Id.
 */
using System;
using System.Collections.Generic;

namespace WelroMex.Application.Projections.Pages.Indexing
{
    internal interface IQueue
    {
        Guid Id { get; }
        IEnumerable<IItem> Items { get; }
        string Name { get; }
        Guid TypeId { get; }
    }
}
