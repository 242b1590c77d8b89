namespace WelroMex.API.Administration.Shared.Fields.Models
{
    /// <summary>
    /// One constraint applied to a search.
    /// </summary>
    public class DefaultConstraint
    {
        /// <summary>
        /// Property to restrict to when searching on value
        /// </summary>
        public string Property { get; set; }

        /// <summary>
        /// Operator for constraint e.g. '='
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Placeholder value to replace at run time with search value. Specified as '{key}'
        /// </summary>
        public string Placeholder { get; set; }
    }
}
