namespace WelroMex.Util.Filter.Data
{
    /// <summary>
    /// Redeclares ToString so that the standardised form is part of the contract and not just the
    /// default inherited from object.
    /// </summary>
    public interface IFilterStringable : IFilterData
    {
        /// <summary>
        /// Converts the wrapped data to a standardised representation of it. For example, a <see cref="FilterString"/> will not be quoted and a <see cref="FilterFloat"/> will have a defined number of decimal places
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
