/*
 * Carries optional custom CSS strings for the page and for links.
 */
namespace WelroMex.MVC.Pages.Forms.Models
{
	public class CssModel
	{
		public string? PageCustomCss { get; set; }
		public string? LinkCustomCss { get; set; }
	}
}
