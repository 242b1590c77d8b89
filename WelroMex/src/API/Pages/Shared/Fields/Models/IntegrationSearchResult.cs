/*
 * One search hit returned to the client, filled from a SearchNode by IntegrationSearchResults,
 * with properties as string key-value pairs.
 */
using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public class IntegrationSearchResult
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool? IsContainer { get; set; }
		public bool? HasChildren { get; set; }
		public string ParentId { get; set; }
		public string ParentName { get; set; }
		public IEnumerable<KeyValuePair<string, string>> Properties { get; set; }
	}
}
