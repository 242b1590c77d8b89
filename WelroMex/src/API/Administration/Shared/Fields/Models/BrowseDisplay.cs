namespace WelroMex.API.Administration.Shared.Fields.Models
{
    /// <summary>
    /// The columns shown when browsing integration records.
    /// </summary>
    public class BrowseDisplay
    {
        /// <summary>
        /// List of properties to start off displayed. Only used when record count is above a certain threshold
        /// </summary>
        public string[] DefaultShown { get; set; }

        /// <summary>
        /// List of columns to restrict to. If empty, all columns are displayed
        /// </summary>
        public string[] RestrictShown { get; set; }
    }
}
