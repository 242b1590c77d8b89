/*
 * Adds the chosen submit action to a fielded submit payload of field results.
 */
using WelroMex.New_Business.Forms.Fields;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal interface IDFASubmitPayload : IFieldedSubmitPayload
    {
        ISubmitAction Action { get; }
    }
}
