/*
 * A tracked queue upload: its id, page, queue and file name.
 */
namespace WelroMex.WebAPI.Commands.Pages.RIA
{
    public interface IQueueUploadEntry
    {
        string Id { get; }
        string PageId { get; }
        string QueueId { get; }
        string Name { get; }
    }
}
