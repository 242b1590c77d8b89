/*
 * Fluent setup for a driver session. Each On method registers an async handler and returns an
 * ILiveDriverSession for chaining, and Submit yields the resulting IDriverSession.
 */
using System;
using System.Threading.Tasks;

namespace WelroMex.New_Core.Types.Internal
{
    public interface ILiveDriverSession
    {
        ILiveDriverSession OnNewPage(Func<RawScannedPage, Task> action);
        ILiveDriverSession OnStatusChanged(Func<ScanSessionStatus, Task> action);
        ILiveDriverSession OnError(Func<string, Task> action);

        Task<IDriverSession> Submit();
    }
}
