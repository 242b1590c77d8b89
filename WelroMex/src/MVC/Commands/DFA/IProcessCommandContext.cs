/*
 * Holds the DFA page a process command works against, settable by callers.
 */
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.MVC.Commands.DFA
{
    public interface IProcessCommandContext
    {
        IDFAPage Page { get; set; }
    }
}
