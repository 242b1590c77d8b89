/*
 * View data for a token error, shaped like SavedModel, with ShowUrl and StartOver defaulting to
 * true.
 */
using WelroMex.MVC.Models.Shared.Page;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class TokenErrorModel
	{
		public string? Token { get; set; }
		public PageModel? Page { get; set; }
		public bool IsEmbedded { get; set; }
		public bool ShowUrl { get; set; } = true;
		public bool StartOver { get; set; } = true;
		public bool HasTemplate { get; set; }
		public string? TemplateContent { get; set; }
		public string? CssUrl { get; set; }
	}
}
