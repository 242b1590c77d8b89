using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    /// <summary>
    /// A setting a connector asks for (its template), or a stored value for it.
    /// </summary>
    public class Setting
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }

        public string Value { get; set; }

        public SettingEditor SettingEditor { get; set; }
    }

    /// <summary>
    /// How a setting is entered; the site sends Password settings Base64-encoded.
    /// </summary>
    public enum SettingEditor
    {
        Text,
        Password
    }

    /// <summary>
    /// One setting value sent with a request.
    /// </summary>
    public class SettingValue
    {
        public string Id { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// An action a connector offers for browse, search, lookup, upload or download.
    /// </summary>
    public class ActionInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A connector type the service offers and what it supports.
    /// </summary>
    public class IntegrationInfo
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public bool? SupportsBrowse { get; set; }

        public bool? SupportsLookup { get; set; }

        public bool? SupportsSearch { get; set; }

        public bool? SupportsUpload { get; set; }
    }

    /// <summary>
    /// Version and usage of the running service.
    /// </summary>
    public class ServiceInfo
    {
        public string ServerVersion { get; set; }

        public string MinimumApiVersion { get; set; }

        public string LatestApiVersion { get; set; }

        public System.DateTime? StartedAt { get; set; }

        public long TotalRequests { get; set; }
    }

    /// <summary>
    /// Outcome of a connector call; the names match the site's IntegrationStatusCode.
    /// </summary>
    public enum ResponseStatusCode
    {
        Success,
        Unauthorised,
        Forbidden,
        NotFound,
        Unavailable,
        Error
    }

    /// <summary>
    /// What every connector request carries: the instance's connection settings and the user's
    /// client authorisation, if any.
    /// </summary>
    public abstract class ConnectorRequest
    {
        public ClientAuthorisation ClientAuthorisation { get; set; }

        public IEnumerable<SettingValue> ConnectionSettings { get; set; }
    }

    /// <summary>
    /// What every connector response carries.
    /// </summary>
    public abstract class ConnectorResponse<TStatusCode> where TStatusCode : struct
    {
        public TStatusCode? StatusCode { get; set; }

        public IEnumerable<string> Errors { get; set; }
    }
}
