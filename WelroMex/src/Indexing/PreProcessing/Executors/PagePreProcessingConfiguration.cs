using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;

namespace WelroMex.Indexing.PreProcessing.Executors
{
    /// <summary>
    /// The pre-processing pipelines of the indexing pages, as each page configures them; an unknown
    /// page has none, so its items go straight from creation to their queue.
    /// </summary>
    internal class PagePreProcessingConfiguration : IPreProcessingConfiguration
    {
        private readonly IPageManagementService _pageManagement;

        public PagePreProcessingConfiguration(IPageManagementService pageManagement)
        {
            _pageManagement = pageManagement;
        }

        public IReadOnlyList<IPreProcessorStage> For(string pageId) =>
            _pageManagement.GetPage<IIndexingPage>(pageId)?.PreProcessors.ToList() ?? new List<IPreProcessorStage>();
    }
}
