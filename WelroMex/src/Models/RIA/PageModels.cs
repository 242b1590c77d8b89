using System;
using System.Collections.Generic;
using NodaTime;
using WelroMex.MVC.Models.RIA;
using WelroMex.MVC.Pages.Indexing.Models;

namespace WelroMex.Models.RIA
{
    /// <summary>
    /// The indexing page an item is shown on, with the group its items can be moved within.
    /// </summary>
    public class PageModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool DetailedHistory { get; set; }
        /// <summary>
        /// Null when the page is in no group.
        /// </summary>
        public GroupModel Group { get; set; }
    }

    public class GroupModel
    {
        public bool CanMoveItems { get; set; }
        public string ControlName { get; set; }
        public GroupMemberModel[] Members { get; set; }
    }

    public class GroupMemberModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class QueueModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public QueueTypeModel Type { get; set; }
    }

    public class QueueTypeModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// An item on the detail screen: its files (subject first, then attachments and artefacts)
    /// and its history.
    /// </summary>
    public class ItemModel
    {
        public string Id { get; set; }
        public FileModel[] Files { get; set; } = new FileModel[0];
        public HistoryModel[] History { get; set; } = new HistoryModel[0];
    }

    public class HistoryModel
    {
        public string Type { get; set; }
        public Instant Timestamp { get; set; }
        public string User { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// Who works on the item now, shown while another user holds it.
    /// </summary>
    public class ProcessingModel
    {
        public string Message { get; set; }
        public IndexingUserModel User { get; set; }
        public Instant Timestamp { get; set; }
    }

    public class StateModel
    {
        public ProcessingModel Processing { get; set; }
    }

    /// <summary>
    /// A button of the detail screen, disabled when the quota does not allow its action.
    /// </summary>
    public abstract class ActionModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Disabled { get; set; }
    }

    public class RejectActionModel : ActionModel
    {
        public bool EnableComments { get; set; }
        public bool ExceptionCommentsMandatory { get; set; }
    }

    public class RouteActionModel : ActionModel
    {
        public RoutingModel Routing { get; set; }
    }

    public class SaveActionModel : ActionModel
    {
    }

    public class DownloadActionModel : ActionModel
    {
    }

    public class DeleteActionModel : ActionModel
    {
    }
}
