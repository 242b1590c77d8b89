namespace PriraTor.WebApps.Util.Filter
{
    /// <summary>
    /// A named value that placeholders can read and filter methods take and return.
    /// </summary>
    public interface IFilterData
    {
        string Name { get; }
    }
}
