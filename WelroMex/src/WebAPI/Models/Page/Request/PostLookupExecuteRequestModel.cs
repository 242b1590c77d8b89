/*
 * Request body for running a lookup: the search text, plus other field values keyed by string and
 * sent as "relatedFields".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelroMex.WebAPI.Models.Page.Request
{
    [DataContract]
    public class PostLookupExecuteRequestModel
    {
        [DataMember(Name = "relatedFields")]
        public Dictionary<string, string> ExistingFieldValues { get; set; }

        [DataMember(Name = "searchValue")]
        public string SearchValue { get; set; }
    }
}
