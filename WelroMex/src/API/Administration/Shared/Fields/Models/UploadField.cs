/*
 * Upload field limits: allowed types as one string, maximum size, minimum and maximum file counts
 * and a Multiple flag; unset numbers stay zero.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class UploadField : Field
    {
	    public const string TypeId = "upload";

	    public override string Type { get; } = TypeId;

	    public string AllowedTypes { get; set; }

	    public int MaximumSize { get; set; }

	    public int MaximumFiles { get; set; }

	    public int MinimumFiles { get; set; }

	    public bool Multiple { get; set; }

	    public string HelpText { get; set; }
    }
}
