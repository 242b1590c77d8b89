/*
 * States of a scan session. Pending is value zero and therefore the default.
 */
namespace WelroMex.New_Core.Types.Internal
{
    public enum ScanSessionStatus
    {
        Pending,
        Creating,
        Idle,
        Closed,
        Scanning,
        Paused,
        Cancelling,
        Cancelled,
        Faulted,
        Processing
    }
}
