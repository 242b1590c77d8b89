/*
 * Wraps the search types offered by an integration, serialized under "types". The constructor
 * keeps the given sequence without enumerating it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.WebAPI.Models.Page.Response
{
    [DataContract]
    public class GetIntergrationSearchTypesResponseModel
    {
        public GetIntergrationSearchTypesResponseModel(IEnumerable<SearchType> results)
        {
            SearchTypes = results;
        }

        [DataMember(Name = "types")]
        public IEnumerable<SearchType> SearchTypes { get; private set; }
    }
}
