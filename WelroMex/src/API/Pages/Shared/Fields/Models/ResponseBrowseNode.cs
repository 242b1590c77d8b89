/*
 * Client model for a browsed node: id, name, optional selectability and hierarchy flags, parent
 * identity and string key-value properties.
 */
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public class ResponseBrowseNode
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool? CanSelect { get; set; }
		public bool? IsContainer { get; set; }
		public bool? HasChildren { get; set; }
		public string ParentId { get; set; }
		public string ParentName { get; set; }
		public IEnumerable<KeyValuePair<string, string>> Properties { get; set; }
	}
}
