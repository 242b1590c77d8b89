/*
 * Pairs a user id with a NodaTime Instant timestamp.
 */
using NodaTime;

namespace WelroMex.Pages.RIA.Indexing
{
    public interface IProcessingStatus
    {
        Instant Timestamp { get; }
        string UserId { get; }
    }
}
