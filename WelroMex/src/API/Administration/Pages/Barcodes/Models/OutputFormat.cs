/*
 * Output format choices for barcodes: a web page or a PDF.
 */
namespace WelroMex.API.Administration.Pages.Barcodes.Models
{
    public enum OutputFormat
    {
        WebPage,
        PDF
    }
}
