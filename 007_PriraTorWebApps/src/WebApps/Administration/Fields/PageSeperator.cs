namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Starts a new section of a form.
    /// </summary>
    public class PageSeperator : Field
    {
        public bool Optional { get; set; }
        public string HelpText { get; set; }
    }
}
