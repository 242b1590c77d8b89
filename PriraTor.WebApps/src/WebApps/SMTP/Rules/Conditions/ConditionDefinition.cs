namespace PriraTor.WebApps.SMTP.Rules.Conditions
{
    /// <summary>
    /// A test on one field of a message: Value is compared with Property using Constraint.
    /// </summary>
    public class ConditionDefinition
    {
        public ConditionProperty Property { get; set; }

        public ConditionConstraint Constraint { get; set; }

        public string Value { get; set; }
    }

    public enum ConditionProperty
    {
        FromAddress,
        ToAddress,
        Subject,
        Body
    }

    /// <summary>
    /// Comparisons ignore case; Matches takes Value as a regular expression.
    /// </summary>
    public enum ConditionConstraint
    {
        Contains,
        Matches,
        StartsWith,
        EndsWith
    }
}
