/*
 * Reply to a file upload, serialized by Json.NET as uploadedId and fileName.
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class UploadFileResponse
	{

		[JsonProperty(PropertyName = "uploadedId")]
		public string? Id { get; set; }

		[JsonProperty(PropertyName = "fileName")]
		public string? Name { get; set; }
	}
}
