using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Forms.Output;
using PriraTor.WebApps.Bundle;

namespace PriraTor.WebApps.Forms.Output.Items
{
    /// <summary>
    /// Writes an item of an output (the metadata, artefacts or files of a submission) into a folder,
    /// whatever kind of item it is.
    /// </summary>
    public interface IOutputItemRunner
    {
        Task Run(DirectoryInfoBase outputDirectory, IOutputItem itemType, IBundle submission, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Writes one kind of item of an output into a folder.
    /// </summary>
    public interface IOutputItemRunner<in T> : IOutputItemRunner where T : IOutputItem
    {
        Task Run(DirectoryInfoBase outputDirectory, T itemType, IBundle submission, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Base of the runners of one kind of item; an item of another kind is refused.
    /// </summary>
    public abstract class OutputItemRunner<T> : IOutputItemRunner<T> where T : IOutputItem
    {
        public abstract Task Run(DirectoryInfoBase outputDirectory, T itemType, IBundle submission, CancellationToken cancellationToken);

        Task IOutputItemRunner.Run(DirectoryInfoBase outputDirectory, IOutputItem itemType, IBundle submission, CancellationToken cancellationToken) =>
            Run(outputDirectory, (T)itemType, submission, cancellationToken);
    }
}
