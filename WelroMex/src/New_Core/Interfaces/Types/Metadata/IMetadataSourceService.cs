/*
 * Extracts a metadata collection from a file of type TFile, with optional settings. Because TFile
 * is contravariant, a service for IFile also serves any subtype.
 */
using PriraTor.WebApps.Administration.Infrastructure.Metadata;
using PriraTor.WebApps.Files;
using PriraTor.WebApps.Metadata;

namespace WelroMex.New_Core.Interfaces.Types.Metadata
{
    public interface IMetadataSourceService<in TFile> where TFile : IFile
    {
        IMetadataCollection GetMetadataFor(TFile file, IMetadataSettings settings = null);
    }
}
