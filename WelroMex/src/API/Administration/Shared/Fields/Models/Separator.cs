/*
 * Separator field with an Optional flag and InformationText.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class Separator : Field
    {
	    public const string TypeId = "separator";

	    public override string Type { get; } = TypeId;

	    public bool Optional { get; set; }

	    public string InformationText { get; set; }
    }
}
