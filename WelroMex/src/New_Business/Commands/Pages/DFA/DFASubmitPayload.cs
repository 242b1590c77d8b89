/*
 * Field results plus the chosen action, settable only within this assembly.
 */
namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal sealed class DFASubmitPayload : FieldedSubmitPayloadBase, IDFASubmitPayload
    {
        public ISubmitAction Action { get; internal set; }
    }
}
