/*
 * Gives process commands a settable DFA page to work on.
 */
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Contexts.Pages;

namespace WelroMex.New_Business.Contexts.Pages.DFA
{
    public interface IProcessCommandContext
    {
        IDFAPage Page { get; set; }
    }
}
