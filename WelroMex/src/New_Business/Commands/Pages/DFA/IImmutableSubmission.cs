/*
 * Exposes, through getters only, a submission's DFA page, its session and a single field result.
 */
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Forms.Fields;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal interface IImmutableSubmission
    {
        IDFAPage Page { get; }

        ISession Session { get; }

        IFieldResult Results { get; }
    }
}
