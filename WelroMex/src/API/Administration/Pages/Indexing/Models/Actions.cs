using Newtonsoft.Json;
using WelroMex.API.Administration.Shared.Output;
using WelroMex.API.Administration.Shared.Output.Models;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    /// <summary>
    /// The actions users can take on an item of the page.
    /// </summary>
    public class Actions
    {
        public ApproveAction Approve { get; set; } = new ApproveAction();

        public RouteAction Route { get; set; } = new RouteAction();

        public ExceptionAction Exception { get; set; } = new ExceptionAction();

        public DeleteAction Delete { get; set; } = new DeleteAction();

        public SaveAction Save { get; set; } = new SaveAction();

        public DownloadAction Download { get; set; } = new DownloadAction();
    }

    public abstract class PageAction
    {
        public bool Enabled { get; set; }

        public string ButtonName { get; set; }
    }

    /// <summary>
    /// Sends the item on to its output and completes it.
    /// </summary>
    public class ApproveAction : PageAction
    {
        [JsonConverter(typeof(OutputConfigurationConverter))]
        public OutputConfigurationModel Configuration { get; set; }
    }

    /// <summary>
    /// Moves the item to another queue (of this page, or another page when users may choose one).
    /// </summary>
    public class RouteAction : PageAction
    {
        public bool RouteCommentsMandatory { get; set; }

        public RouteTargets Targets { get; set; }
    }

    public class RouteTargets
    {
        public string DefaultPage { get; set; }

        public bool UserSelectablePage { get; set; }

        public bool RestrictRouteToGroup { get; set; }
    }

    /// <summary>
    /// Sends the item, with the user's comments, to the exception output.
    /// </summary>
    public class ExceptionAction : PageAction
    {
        public bool ExceptionCommentsMandatory { get; set; }

        [JsonConverter(typeof(OutputConfigurationConverter))]
        public OutputConfigurationModel Configuration { get; set; }
    }

    public class DeleteAction : PageAction
    {
        public ActionPermissions Permissions { get; set; } = new ActionPermissions();
    }

    /// <summary>
    /// Who besides administrators may take the action.
    /// </summary>
    public class ActionPermissions
    {
        public bool AllowUsers { get; set; }

        public bool AllowManagers { get; set; }
    }

    public class SaveAction : PageAction
    {
    }

    public class DownloadAction : PageAction
    {
    }
}
