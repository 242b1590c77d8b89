/*
 * Frontend result with the "verify" type tag and no further fields.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class VerifyFrontendResult : FrontendResult
    {
        public override string Type => "verify";
    }
}
