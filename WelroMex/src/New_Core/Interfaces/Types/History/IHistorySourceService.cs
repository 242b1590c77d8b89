/*
 * Looks up the history collection for a file; it is contravariant, so one service can serve
 * derived file types.
 */
using PriraTor.WebApps.FileSource;
using WelroMex.New_Core.Interfaces.Types.Files.History;

namespace WelroMex.New_Core.Interfaces.Types.History
{
    public interface IHistorySourceService<in TFile>
        where TFile : IFile
    {
        IHistoryCollection GetHistoryFor(TFile file);
    }
}
