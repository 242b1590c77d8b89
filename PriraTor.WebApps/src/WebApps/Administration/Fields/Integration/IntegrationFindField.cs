namespace PriraTor.WebApps.Administration.Fields.Integration
{
    /// <summary>
    /// Finds a record of an integration by browsing, by searching, or both; Value says what of the
    /// record is kept.
    /// </summary>
    public class IntegrationFindField : Field
    {
        public string IntegrationId { get; set; }

        /// <summary>
        /// "browse" or "search"; null opens browse when it is enabled.
        /// </summary>
        public string DefaultView { get; set; }

        public BrowseSettings Browse { get; set; } = new BrowseSettings();

        public SearchSettings Search { get; set; } = new SearchSettings();

        public ValueConfiguration Value { get; set; }
    }

    public class BrowseSettings
    {
        public string ActionId { get; set; }
        public bool Enabled { get; set; }
        public SavedSetting[] Settings { get; set; }
        public BrowseDisplay Display { get; set; }
        public string DefaultContainer { get; set; }
    }

    public class BrowseDisplay
    {
        public string[] RestrictShown { get; set; }
        public string[] DefaultShown { get; set; }
    }

    public class SearchSettings
    {
        public string ActionId { get; set; }
        public bool Enabled { get; set; }
        public SavedSetting[] Settings { get; set; }
        public SearchDisplay Display { get; set; }
    }

    public class SearchDisplay
    {
        public string[] RestrictShown { get; set; }
        public string[] DefaultShown { get; set; }

        /// <summary>
        /// Allows a search with no constraints.
        /// </summary>
        public bool EmptySearch { get; set; }

        /// <summary>
        /// Runs the search as soon as the search view opens.
        /// </summary>
        public bool TriggerOnOpen { get; set; }
        public DefaultConstraints DefaultConstraints { get; set; }
    }

    public class DefaultConstraints
    {
        public bool Enabled { get; set; }
        public string Type { get; set; }
        public DefaultConstraint[] Constraints { get; set; } = new DefaultConstraint[0];
    }

    public class DefaultConstraint
    {
        public string Property { get; set; }
        public string Operator { get; set; }

        /// <summary>
        /// The constraint's value; may hold placeholders filled from other fields.
        /// </summary>
        public string Placeholder { get; set; }
    }

    /// <summary>
    /// "simple" keeps one key (and display) property; "record" keeps a formatted record.
    /// </summary>
    public class ValueConfiguration
    {
        public string Type { get; set; }
        public SimpleValueConfiguration Simple { get; set; }
        public RecordValueConfiguration Record { get; set; }
    }

    public class SimpleValueConfiguration
    {
        public string Key { get; set; }
        public string[] Display { get; set; }
    }

    public class RecordValueConfiguration
    {
        public string[] Properties { get; set; }
        public bool UseAll { get; set; }
        public string[] Display { get; set; }
        public RecordValueFormat Format { get; set; }
    }

    public enum RecordValueFormat
    {
        Turbo,
        Piped
    }
}
