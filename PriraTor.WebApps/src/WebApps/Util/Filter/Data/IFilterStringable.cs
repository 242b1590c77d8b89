namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// Data with a text form; a placeholder that ends on such data is replaced by ToString().
    /// </summary>
    public interface IFilterStringable : IFilterData
    {
        string ToString();
    }
}
