using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    /// <summary>
    /// Adds a file to the indexing queue that an indexing action names. Implemented by the
    /// indexing application.
    /// </summary>
    public interface IMessageIndexer
    {
        Task Index(IndexingActionDefinition target, string fileName, Stream content, CancellationToken cancellationToken);
    }
}
