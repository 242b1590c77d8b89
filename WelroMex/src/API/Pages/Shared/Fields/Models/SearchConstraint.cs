/*
 * Data-contract filter for a search: a field id, a filter operator and a value, serialized as
 * fieldId, operator and value.
 */
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	[DataContract]
	public class SearchConstraint
	{
		[DataMember(Name = "fieldId")]
		public string FieldId { get; set; }

		[DataMember(Name = "operator")]
		public SearchFilterOperator Operator { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}
}
