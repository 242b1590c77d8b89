/*
 * Pairs a downloadable data stream with the file name to give it.
 */
using System.IO;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class DownloadFormResponse
	{
		public Stream? Data { get; set; }
		public string? Filename { get; set; }
	}
}
