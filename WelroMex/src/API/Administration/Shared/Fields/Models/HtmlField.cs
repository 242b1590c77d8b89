/*
 * Field that carries Content and an HtmlFieldRenderType for Display.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class HtmlField : Field
	{
		public const string TypeId = "html";

		public override string Type { get; } = TypeId;

		public HtmlFieldRenderType Display { get; set; }

		public string Content { get; set; }
	}
}
