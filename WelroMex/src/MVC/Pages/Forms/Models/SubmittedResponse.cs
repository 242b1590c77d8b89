/*
 * View data after a submission: submission id, token, download flag, embedding, page, template and
 * CSS options, with StartOver defaulting to true.
 */
using WelroMex.MVC.Models.Shared.Page;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class SubmittedResponse
	{
		public string? SubmissionId { get; set; }

		public string? Token { get; set; }

		public bool Downloadable { get; set; }

		public bool IsEmbedded { get; set; }

		public PageModel? Page { get; set; }

		public bool StartOver { get; set; } = true;

		public bool HasTemplate { get; set; }

		public string? TemplateContent { get; set; }

		public string? CssUrl { get; set; }
	}
}
