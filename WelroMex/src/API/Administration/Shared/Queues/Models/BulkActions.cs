namespace WelroMex.API.Administration.Shared.Queues.Models
{
    /// <summary>
    /// The page actions that can be run on several selected items of a queue at once.
    /// </summary>
    public class BulkActions
    {
        public BulkAction[] Actions { get; set; } = new BulkAction[0];
    }

    /// <summary>
    /// A page action (by id) offered for selected items, to "users", "managers" or
    /// "administrators".
    /// </summary>
    public class BulkAction
    {
        public string Id { get; set; }

        public bool Enabled { get; set; }

        public string Access { get; set; }
    }
}
