/*
 * A process action reduced to its string id and the metadata it carries.
 */
using PriraTor.WebApps.Metadata;

namespace WelroMex.Domain.Pages.Indexing
{
    internal interface IProcessAction
    {
        string Id { get; }
        IMetadataCollection Metadata { get; }
    }
}
