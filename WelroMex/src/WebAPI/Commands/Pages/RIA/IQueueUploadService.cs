using System.Collections.Concurrent;

namespace WelroMex.WebAPI.Commands.Pages.RIA
{
    /// <summary>
    /// Creates queue upload entries for a file, page and queue, fetches them by id and removes
    /// them.
    /// </summary>
    public interface IQueueUploadService
    {
        IQueueUploadEntry CreateNew(string filename, string pageId, string queueId);
        IQueueUploadEntry Get(string id);
        bool Remove(IQueueUploadEntry entry);
    }
}
