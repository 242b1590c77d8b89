/*
 * Data shapes for the session status response: the session id, its pages, and its status name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelroMex.WebAPI.Actions.Scanner
{
    [DataContract]
    public class GetSessionStatusResponseModel
    {
        [DataMember]
        public string Id { get; internal set; }

        [DataMember]
        public IEnumerable<SessionPageModel> Pages { get; internal set; }

        [DataMember]
        public string Status { get; internal set; }
    }

    /// <summary>
    /// One page entry in the status response: the page id and its size as a long.
    /// </summary>
    public class SessionPageModel
    {
        public string Id { get; internal set; }
        public long Size { get; internal set; }
    }
}
