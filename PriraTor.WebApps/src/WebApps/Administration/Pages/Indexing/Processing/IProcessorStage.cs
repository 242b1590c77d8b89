using System;

namespace PriraTor.WebApps.Administration.Pages.Indexing.Processing
{
    /// <summary>
    /// One output step of an action, run by the item processor.
    /// </summary>
    public interface IProcessorStage
    {
        Guid Id { get; }
    }
}
