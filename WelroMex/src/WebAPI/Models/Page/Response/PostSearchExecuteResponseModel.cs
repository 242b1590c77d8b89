/*
 * Internal response for an executed search. It copies the result nodes into "data" and the display
 * properties into "properties" from a SearchResponse, which must not be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.WebAPI.Models.Page.Response
{
    [DataContract]
    class PostSearchExecuteResponseModel
    {
        public PostSearchExecuteResponseModel(SearchResponse results)
        {
            Data = results.Results;
            Properties = results.DisplayProperties;
        }

        [DataMember(Name = "properties")]
        public IEnumerable<NodeProperty> Properties { get; private set; }

        [DataMember(Name = "data")]
        public IEnumerable<SearchNode> Data { get; private set; }


    }
}
