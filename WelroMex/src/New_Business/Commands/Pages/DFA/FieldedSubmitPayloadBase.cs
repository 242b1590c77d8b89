/*
 * Base payload holding field results; Results can be set only within this assembly.
 */
using WelroMex.New_Business.Forms.Fields;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal class FieldedSubmitPayloadBase: IFieldedSubmitPayload
    {
        public IFieldResult[] Results { get; internal set; }
    }
}
