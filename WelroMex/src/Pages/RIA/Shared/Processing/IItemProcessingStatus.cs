/*
 * Item processing record holding a NodaTime Instant timestamp and a username.
 */
using NodaTime;

namespace WelroMex.Pages.RIA.Shared.Processing
{
    public interface IItemProcessingStatus
    {
        Instant Timestamp { get; }
        string Username { get; }
    }
}
