/*
 * Carries the metadata collection produced by a metadata generation command.
 */
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Commands.Form
{
    public interface IGenerateMetadataResponse
    {
        IMetadataCollection Metadata { get; }

    }
}
