/*
 * States of a queue. Open is value zero, so an uninitialized value reads as Open.
 */
namespace WelroMex.API.Pages.Indexing.Models
{
    public enum QueueStatus
    {
        Open,
        Suspended,
        Closed
    }
}
