namespace WelroMex.Util.Filter
{
    /// <summary>
    /// Every value passed between filter nodes and methods implements this.
    /// </summary>
    public interface IFilterData
    {
        /// <summary>
        /// Name of the data being held
        /// </summary>
        string Name { get; }
    }
}
