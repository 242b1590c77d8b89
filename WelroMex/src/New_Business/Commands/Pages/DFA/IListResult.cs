/*
 * Returns a list of DFA pages as an enumerable result.
 */
using System.Collections.Generic;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public interface IListResult
    {
        IEnumerable<Models.Settings.AppPages.DFAPage> Pages { get; }
    }
}
