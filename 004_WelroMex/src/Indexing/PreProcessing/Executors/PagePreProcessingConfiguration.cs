using System.Collections.Generic;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;

namespace WelroMex.Indexing.PreProcessing.Executors
{
    /// <summary>
    /// The pre-processing pipelines of the indexing pages. The stored indexing page (RIAPage) holds
    /// no pipeline, so every page's items go straight from creation to their queue.
    /// </summary>
    internal class PagePreProcessingConfiguration : IPreProcessingConfiguration
    {
        private static readonly IPreProcessorStage[] None = new IPreProcessorStage[0];

        public IReadOnlyList<IPreProcessorStage> For(string pageId) => None;
    }
}
