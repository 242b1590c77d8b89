using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;

namespace WelroMex.New_Business.Pages.DFA
{
    /// <summary>
    /// Handle the output action of a forms portal page
    /// </summary>
    public interface IDfaOutputStrategy
    {
        /// <summary>
        /// Runs the output action for a forms portal page.
        /// </summary>
        Task OutputAsync(IDFAPage page, CancellationToken ct);
    }
}
