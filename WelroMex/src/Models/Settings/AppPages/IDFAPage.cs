/*
 * Adds read-only DFA settings to a fielded page: generation flags, output settings and a session
 * directory.
 */
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Settings.Shared;

namespace WelroMex.Models.Settings.AppPages
{
    public interface IDFAPage :IFieldedPage
    {
        bool GenerateNew { get; }

        bool GeneratePdf { get; }

        OutputSettings OutputSettings { get; }

        string SessionDirectory { get; }
    }
}
