/*
 * Outcome of a form request, settable only within this assembly; SubmitFormRequestHandler treats a
 * non-blank Error as failure.
 */
namespace WelroMex.MVC.Pages.Forms.Models
{
	public class SubmitResultModel
	{
		public string? SubmissionId { get; internal set; }

		public string? TemplateId { get; internal set; }

		public bool Deleted { get; internal set; }

		public string? SavedId { get; internal set; }

		public string? Error { get; internal set; }
	}
}
