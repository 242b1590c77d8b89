using System;
using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    public class GetDefaultUploadPropertiesRequest : ConnectorRequest
    {
    }

    /// <summary>
    /// What an upload of the connector asks for: its built-in fields, its settings and whether
    /// users may add fields of their own (of the given types).
    /// </summary>
    public class GetDefaultUploadPropertiesResponse : ConnectorResponse<ResponseStatusCode>
    {
        public bool? AllowUserToAddFields { get; set; }

        public IEnumerable<Setting> UploadSettings { get; set; }

        public IEnumerable<UploadField> BuiltinFields { get; set; }

        public IEnumerable<string> FieldTypes { get; set; }
    }

    /// <summary>
    /// A metadata field given to the outside system with an upload.
    /// </summary>
    public class UploadField
    {
        public string Id { get; set; }

        public string FieldName { get; set; }

        public string Type { get; set; }

        public bool? Mandatory { get; set; }

        public bool? DefaultToStaticValue { get; set; }

        public string StaticValueDefault { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A file announced with an upload task; its content follows by name.
    /// </summary>
    public class UploadFile
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// An upload to an outside system. The service creates it, receives its files, and once begun
    /// works through it; its status tells how far it got.
    /// </summary>
    public class UploadTask
    {
        public Guid Id { get; set; }

        public string IntegrationId { get; set; }

        public string ActionId { get; set; }

        public ClientAuthorisation ClientAuthorisation { get; set; }

        public IEnumerable<Setting> ConnectionSettings { get; set; }

        public IEnumerable<Setting> UploadSettings { get; set; }

        public IEnumerable<UploadField> BuiltinFields { get; set; }

        public IEnumerable<UploadField> CustomFields { get; set; }

        public IEnumerable<UploadFile> Files { get; set; }

        public UploadTaskStatusCode? StatusCode { get; set; }

        public string StatusMessage { get; set; }

        public DateTime ModifiedOn { get; set; }
    }

    public enum UploadTaskStatusCode
    {
        Undefined,
        Initialised,
        ReceivedFromClient,
        Pending,
        Queued,
        InProgress,
        Processing,
        Retrying,
        CheckedIn,
        CheckOutFailed,
        Completed,
        Failed
    }
}
