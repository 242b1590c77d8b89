/*
 * Carries a metadata collection as a response; only code in the same assembly can set it.
 */
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Commands.Form {
    public class GenerateMetadataResponse : IGenerateMetadataResponse {
        public IMetadataCollection Metadata { get; internal set; }
    }
}
