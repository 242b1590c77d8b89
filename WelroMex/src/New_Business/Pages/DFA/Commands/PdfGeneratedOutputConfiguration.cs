/*
 * Holds the settings for one PDF generation run: the page to render, the stream to write into, and
 * the attachment policy to apply.
 */
using WelroMex.Models.Settings.AppPages;
using System.IO;
using static WelroMex.New_Business.Pages.DFA.Commands.PdfGeneratedOutputConfiguration;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
	public class PdfGeneratedOutputConfiguration : IOutputGeneratorConfiguration
	{
        public enum AttachmentPolicyType
        {
            Filename,
            Appendix,
            Reference
        };

        private readonly MemoryStream _writeTo;

        public PdfGeneratedOutputConfiguration(MemoryStream writeTo, IDFAPage page)
        {
            _writeTo = writeTo;

            this.Page = page;
        }

        public AttachmentPolicyType AttachmentPolicy { get; set; }

		/// <summary>
		/// The factory resolves the generator by this string, so it must equal the generator's
		/// registration name.
		/// </summary>
		public string Type => nameof(PdfOutputGenerator);

		/// <summary>
		/// The caller owns this stream; nothing here rewinds or disposes it.
		/// </summary>
		public Stream Output => _writeTo;

		public IDFAPage Page { get; }
	}
}
