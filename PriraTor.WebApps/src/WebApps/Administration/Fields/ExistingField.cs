namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A field read from the metadata file that came with an item.
    /// </summary>
    public class ExistingField : Field
    {
        public bool ReadOnly { get; set; }
    }
}
