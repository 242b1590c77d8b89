/*
 * One selectable option; when no value is given, the value falls back to the name.
 */
namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class SelectionValue
	{
		public SelectionValue(string name, string value = null)
		{
			Name = name;
			Value = value ?? name;
		}

		public string Name { get; set; }

		public string Value { get; set; }
	}
}
