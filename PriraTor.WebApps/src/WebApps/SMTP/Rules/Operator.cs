namespace PriraTor.WebApps.SMTP.Rules
{
    /// <summary>
    /// How the conditions of a rule combine.
    /// </summary>
    public enum Operator
    {
        Or,
        And
    }
}
