/*
 * Request body for executing a search of a given type. It holds a list of constraints, each
 * comparing a field id with a value through a filter operator, plus a query operator in Mode. Only
 * members marked DataMember are serialized, under the names given there.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.WebAPI.Models.Page.Request
{
    [DataContract]
    public class PostExecuteSearchRequestModel
    {
        [DataMember(Name = "constraints")]
        public IEnumerable<SearchPayloadConstraintModel> Constraints { get; set; }

        [DataMember(Name = "mode")]
        public SearchQueryOperator Mode { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }
    }

    [DataContract]
    public class SearchPayloadConstraintModel
    {
        [DataMember(Name = "fieldId")]
        public string FieldId { get; set; }

        [DataMember(Name = "operator")]
        public SearchFilterOperator Operator { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
