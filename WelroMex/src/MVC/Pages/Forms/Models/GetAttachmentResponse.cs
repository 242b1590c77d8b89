/*
 * Immutable pair of an attachment's name and its file, both set once by the constructor.
 */
using System.IO.Abstractions;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class GetAttachmentResponse
	{
		public string Name { get; }
		public FileInfoBase File { get; }

		public GetAttachmentResponse(string name, FileInfoBase file)
		{
			Name = name;
			File = file;
		}
	}
}
