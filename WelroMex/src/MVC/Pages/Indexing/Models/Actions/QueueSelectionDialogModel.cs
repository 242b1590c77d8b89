/*
 * Frontend descriptor tagged "queue-selection" that snapshots UserSelectablePage,
 * RestrictRouteToGroup and DefaultPage from a QueueSelectionDialog. All three are get-only copies
 * taken once, in the constructor.
 */
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace WelroMex.MVC.Pages.Indexing.Models.Actions
{
    internal class QueueSelectionDialogModel : ActionFrontend
    {
        public override string Type => "queue-selection";
        
        public bool UserSelectablePage { get; }
        public bool RestrictRouteToGroup { get; }
        public string DefaultPage { get; }
        public QueueSelectionDialogModel(QueueSelectionDialog queueSelectionDialog)
        {
            UserSelectablePage = queueSelectionDialog.UserSelectablePage;
            RestrictRouteToGroup = queueSelectionDialog.RestrictRouteToGroup;
            DefaultPage = queueSelectionDialog.DefaultPage;
        }
    }
}
