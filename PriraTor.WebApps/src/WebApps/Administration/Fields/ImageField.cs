namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Shows a stored image, by ImageId.
    /// </summary>
    public class ImageField : Field
    {
        public string ImageId { get; set; }
    }
}
