/*
 * Data-contract body of an integration search: constraints, a query operator mode, a type string
 * and a field map, serialized under lowercase member names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	[DataContract]
	public class IntegrationSearchPayload
	{
		[DataMember(Name = "constraints")]
		public IEnumerable<SearchConstraint> Constraints { get; set; }
		[DataMember(Name = "mode")]
		public SearchQueryOperator Mode { get; set; }
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "fields")]
		public Dictionary<string, string> Fields { get; set; }
	}
}
