/*
 * Exposes the field results of a submit payload as an array.
 */
using WelroMex.New_Business.Forms.Fields;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal interface IFieldedSubmitPayload
    {
        IFieldResult[] Results { get; }
    }
}
