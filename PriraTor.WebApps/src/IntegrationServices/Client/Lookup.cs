/*
 * Request and reply of a connector lookup: the lookup settings go with the connection settings,
 * and the reply lists name-value pairs under its own status code, whose members match
 * ResponseStatusCode.
 */
using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    public class LookupRequest : ConnectorRequest
    {
        public IEnumerable<SettingValue> LookupSettings { get; set; }
    }

    public class LookupResponse : ConnectorResponse<LookupResponseStatusCode>
    {
        public IEnumerable<LookupValue> Values { get; set; }
    }

    public enum LookupResponseStatusCode
    {
        Success,
        Unauthorised,
        Forbidden,
        NotFound,
        Unavailable,
        Error
    }

    public class LookupValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
