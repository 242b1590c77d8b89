namespace WelroMex.API.Administration.Shared.Fields.Models
{
    /// <summary>
    /// Controls how integration search results are shown.
    /// </summary>
    public class SearchDisplay
    {
        /// <summary>
        /// List of columns to start off displayed. I.e. initial set of results
        /// </summary>
        public string[] DefaultShown { get; set; }

        /// <summary>
        /// List of columns to restrict to. If empty, all columns are displayed
        /// </summary>
        public string[] RestrictShown { get; set; }

        /// <summary>
        /// Whether or not the search allows an empty term to be submitted
        /// </summary>
        public bool EmptySearch { get; set; }

        /// <summary>
        /// Whether or not search should trigger automatically when opened
        /// </summary>
        public bool TriggerOnOpen { get; set; }

        /// <summary>
        /// Defines default behaviour when no constraints are defined and user opts not to specify any
        /// </summary>
        public DefaultConstraints DefaultConstraints { get; set; } = new DefaultConstraints();
    }
}
