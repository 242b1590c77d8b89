using WelroMex.MVC.Models.RIA;
using WelroMex.New_Core.Mediator;
using MediatR;

namespace WelroMex.MVC.Commands.RIA
{
    /// <summary>
    /// Represents that properties required for an overview of the indexing page.
    /// </summary>
    public class OverviewMvcQuery:IRequest<IndexingOverviewModel>
    {
        /// <summary> ID of the Indexing Page to be fetched</summary>
        public  string PageId { get; }

        /// <summary>
        /// The page id is fixed here and cannot change afterwards. It is not checked until
        /// validation runs.
        /// </summary>
        public OverviewMvcQuery(string pageId)
        {
            PageId = pageId;
        }
    }
}
