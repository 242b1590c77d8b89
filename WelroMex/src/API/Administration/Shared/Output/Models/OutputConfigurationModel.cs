/*
 * Abstract output base: subclasses return their type string from Type, and a null Selection is
 * left out of JSON.
 */
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Shared.Output.Models
{
	public abstract class OutputConfigurationModel
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public OutputSelection Selection { get; set; }

		public abstract string Type { get; }
	}
}
