/*
 * Manages the indexing queues of an indexing page: listing queues, picking a user's default queue,
 * listing or searching the files in a queue, and adding a file to one. The query methods return
 * IQueryable, so further filtering is composed before execution.
 */
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Core.Interfaces.Types;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace WelroMex.New_Core.Interfaces.Services
{
    public interface IIndexingPageService
    {
        IQueryable<IIndexingItem> GetFilesInQueue(IIndexingPage indexPage, string messageQueueId);

        /// <summary>
        /// createQueue and collection default to false and null, so a call can pass just the page,
        /// filename, queue id and stream; the result is a string returned asynchronously.
        /// </summary>
        Task<string> AddFileToQueue(IIndexingPage page, string filename, string queueId, Stream input, bool createQueue = false, IMetadataCollection collection = null);
        string GetDefaultQueue(IIndexingPage indexingPage, IPrincipal user);
        IQueryable<IIndexingQueue> GetQueues(IIndexingPage indexPage);
        IQueryable<IIndexingItem> SearchFilesInQueue(IIndexingPage indexPage, string queueId, string searchValue, ISearchableField fieldToSearch);
    }
}
