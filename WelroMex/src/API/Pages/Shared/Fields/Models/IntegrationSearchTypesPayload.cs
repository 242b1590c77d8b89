/*
 * Request body carrying a string-to-string field map.
 */
using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public class IntegrationSearchTypesPayload
	{
		public Dictionary<string, string> Fields { get; set; }
	}
}
