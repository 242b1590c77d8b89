using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace PriraTor.WebApps.Integrations.EIS.Templates
{
    /// <summary>
    /// What an upload to an instance takes: built-in and custom fields, upload settings, and
    /// whether (and of which types) users may add fields.
    /// </summary>
    public class UploadDefaultPropertiesTemplate
    {
        public string InstanceId { get; set; }

        public IEnumerable<UploadField> BuiltIn { get; set; }

        public IEnumerable<UploadField> CustomSettings { get; set; }

        public IEnumerable<Setting> UploadSettings { get; set; }

        public bool AllowUserFields { get; set; }

        public IEnumerable<string> FieldTypes { get; set; }
    }
}
