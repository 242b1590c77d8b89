/*
 * Grid field whose Columns are nested Field models; Minimum and Maximum are nullable, so either
 * can stay unset.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class GridField : Field
    {
	    public const string TypeId = "grid";

	    public override string Type { get; } = TypeId;

	    public int? Minimum { get; set; }

	    public int? Maximum { get; set; }

	    public bool ReadOnly { get; set; }

	    public Field[] Columns { get; set; }
    }
}
