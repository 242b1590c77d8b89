namespace PriraTor.WebApps.Administration.Pages.Indexing.Processing
{
    /// <summary>
    /// A dialog shown to the user before an action runs.
    /// </summary>
    public interface IFrontEnd
    {
    }

    /// <summary>
    /// Asks for comments.
    /// </summary>
    public class CommentsDialog : IFrontEnd
    {
        public bool Mandatory { get; set; }
    }

    /// <summary>
    /// Asks for the page and queue to send the item to.
    /// </summary>
    public class QueueSelectionDialog : IFrontEnd
    {
        public bool UserSelectablePage { get; set; }

        public bool RestrictRouteToGroup { get; set; }

        public string DefaultPage { get; set; }

        public bool RouteCommentsMandatory { get; set; }
    }

    /// <summary>
    /// Asks which items to merge into the master item.
    /// </summary>
    public class MergeDialog : IFrontEnd
    {
        public string MasterItemId { get; set; }
    }
}
