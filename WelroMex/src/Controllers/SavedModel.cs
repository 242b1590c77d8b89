namespace WelroMex.Controllers
{
    /// <summary>
    ///     Provide a success output for template - to show a page for the operator to identify that the task has been completed
    /// </summary>
    public class SavedModel
    {
        /// <summary>
        ///     The name of the task which is now complete
        /// </summary>
        public string PageName { get; internal set; }
        /// <summary>
        ///     The reference to the item ID of the task
        /// </summary>
        public string Reference { get; internal set; }
        /// <summary>
        ///     The URL this page was much accessed from
        /// </summary>
        public string Url { get; internal set; }
    }
}
