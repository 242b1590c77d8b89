/*
 * Indexing view of a page: its id, its metadata settings and the file source exposed as
 * PendingSource.
 */
using System.Security.Principal;
using PriraTor.WebApps.FileSource;
using WelroMex.New_Core.Interfaces.Types.Metadata;
using WelroMex.New_Core.Services.Metadata;


namespace WelroMex.New_Core.Interfaces
{
    public interface IIndexingPage
    {
        IFileSource PendingSource { get; }

        string Id { get;  }

        IMetadataSettings MetadataSettings { get; }

    }
}
