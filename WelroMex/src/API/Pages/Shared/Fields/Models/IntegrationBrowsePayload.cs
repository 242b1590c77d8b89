/*
 * Browse request body: the node to open plus the current page field values.
 */
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Models {
	public class IntegrationBrowsePayload {
		public string NodeId { get; set; }
		public Dictionary<string, string> Fields { get; set; }
	}
}
