/*
 * Builds a process artifact from a file source entity.
 */
using WelroMex.New_Business.Services.Page;
using PriraTor.WebApps.FileSource;

namespace WelroMex.New_Business.Types.Artifact
{
    public interface IArtifactFactory
    {
        IProcessArtifact FromFileSource(IFileSourceEntity entity);
    }
}
