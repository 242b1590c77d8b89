/*
 * Process action with the fixed id "process"; its metadata can be set only within this assembly.
 */
using PriraTor.WebApps.Metadata;

namespace WelroMex.Domain.Pages.Indexing
{
    internal class ProcessAction : IProcessAction
    {
        public string Id => "process";
        public IMetadataCollection Metadata { get; internal set; }
    }
}
