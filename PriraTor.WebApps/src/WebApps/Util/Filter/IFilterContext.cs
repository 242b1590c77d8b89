namespace PriraTor.WebApps.Util.Filter
{
    /// <summary>
    /// The methods and members that placeholders may use while they are evaluated.
    /// </summary>
    public interface IFilterContext
    {
        IFilterMethodCollection Methods { get; }

        IFilterMemberCollection Members { get; }
    }
}
