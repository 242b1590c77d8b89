namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Help text shown on a form, as HTML or plain text.
    /// </summary>
    public class HtmlField : Field
    {
        public string Value { get; set; } = "Sample Help Field Text";
        public bool IsHtml { get; set; } = true;
    }
}
