/*
 * Output written to a directory: target Directory and Filename, plus flags for a unique file name
 * and for including metadata.
 */
namespace WelroMex.API.Administration.Shared.Output.Models
{
	public sealed class DirectoryOutputConfigurationModel : OutputConfigurationModel
	{
		public const string TypeId = "directory";

		public override string Type => DirectoryOutputConfigurationModel.TypeId;

		public string Directory { get; set; }

		public string Filename { get; set; }

		public bool UniqueFilename { get; set; }

		public bool IncludeMetadata { get; set; }
	}
}
