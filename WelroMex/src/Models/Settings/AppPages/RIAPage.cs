/*
 * Settings for an RIA page, where users review pending files. The page holds pending, submit,
 * exception and custom-action directories, notification timings and addresses, and button labels
 * and switches. Its field list can draw on existing metadata read from ExistingFieldsBasePath.
 * SubmitConfiguration is an abstract XML-polymorphic choice between an upload integration and a
 * directory, told apart by a fixed Type string. GetAvailableDestinationPages reads the app-wide
 * page list, so it depends on the application settings being loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Business.Types.Metadata;
using WelroMex.New_Core.Interfaces.Internal;
using WelroMex.New_Core.Interfaces.Types.Metadata;
using WelroMex.New_Core.Types;
using LanguageLibrary.Properties;

namespace WelroMex.Models.Settings.AppPages
{
    public class RIAPage : AppPage, IRIAPage, IRouteablePage
    {

        /// <summary>
        /// Defaults to "oldest"; any other accepted values are decided elsewhere.
        /// </summary>
        public string AutoOpenNextFileType { get; set; } = "oldest";

        public RIAPage()
        {
            // Unlike DFA pages, RIA pages offer ExistingField, and they offer no image, upload,
            // signature or separator fields.
            AvailableFields = new[]
            {
                new AvailableFieldModel("CustomField"),
                new AvailableFieldModel("LookupField"),
                new AvailableFieldModel("ExistingField"),
                new AvailableFieldModel("GridField"),
                new AvailableFieldModel("BrowseField"),
                new AvailableFieldModel("UserInfoField"),
                new AvailableFieldModel("ConnectorSearchField"),
                new AvailableFieldModel("ConnectorLookupField"),
                new AvailableFieldModel("HtmlField")
            };

            // The three main button labels come from localized resources. The custom action label,
            // style and icon are fixed literals.
            RouteButtonName = Resources.RIA_Route_Button;
            ExceptionButtonName = Resources.RIA_Exception_Button;
            SubmitButtonName = Resources.RIA_Submit_Button;
            CustomActionButtonName = "Custom";
            CustomActionButtonStyle = "btn-primary";
            CustomActionButtonIcon = "glyphicon-share-alt";

            // By default route, exception and submit are on, while rejection comments and the
            // custom action are off.
            EnableRejectionComments = false;
            RouteEnabled = true;
            ExceptionEnabled = true;
            SubmitEnabled = true;
            CustomActionEnabled = false;

            PageType = PageType.RIA;
            // Exception files keep their subfolders by default.
            ExceptionSubFolders = true;
        }

        public bool EnableRejectionComments { get; set; }

        public string PendingDirectory { get; set; }

        public string SubmitDirectory { get; set; }

        public bool SubmitSubFolders { get; set; }

        public Helpers.IndexingDestinations ExceptionDestination { get; set; }

        public string ExceptionDirectory { get; set; }
        public bool ExceptionSubFolders { get; set; }

        public string ExceptionEmailAddress { get; set; }

        /// <summary>
        /// Limits the size of files sent by exception email.
        /// </summary>
        public int ExceptionEmailMaxFileSize { get; set; }
        public int ExceptionDeleteFileDays { get; set; }

        public int ReminderNotificationDays { get; set; }

        public string ReminderNotificationAddress { get; set; }

        public int ManagerNotificationDays { get; set; }

        public string ManagerNotificationAddress { get; set; }

        public bool EnforceFolderSecurity { get; set; }

        public List<Field> Fields { get; set; }

        public string ExistingFieldsBasePath { get; set; }

        public bool AutoOpenNextFile { get; set; }
        public bool KeepFileNameOnOutput { get; set; }
        public string DefaultRoutePage { get; set; }

        public bool UserSelectablePageRoute { get; set; }

        /// <summary>
        /// Returns every RIA page in the loaded application settings, this page included, as
        /// possible routing destinations.
        /// </summary>
        public ICollection<AppPage> GetAvailableDestinationPages()
        {
            return Startup.AppSetting.AppPages.OfType<RIAPage>().ToArray();
        }

        /// <summary>
        /// Not stored in XML; it is filled at runtime.
        /// </summary>
        [XmlIgnore]
        public List<RIAPage> AccessibleGroupPageMembers { get; set; }

        public IEnumerable<AvailableFieldModel> AvailableFields { get; }

        public string SubmitButtonName { get; set; }

        public bool SubmitEnabled { get; set; }
        public bool ExceptionEnabled { get; set; }

        public string ExceptionButtonName { get; set; }
        public bool RouteEnabled { get; set; }
        public string RouteButtonName { get; set; }

        public SubmitConfiguration SubmitConfiguration { get; set; }

        public bool ShowSummaryByDefault { get; set; }
        public bool ShowHistoryInDetail { get; set; }
        /// <summary>
        /// Each read builds a new XmlMetadataSettings from the current ExistingFieldsBasePath, so
        /// changes to the path show up at once.
        /// </summary>
        public IMetadataSettings MetadataSettings => GetMetadataConfiguration();

        private IMetadataSettings GetMetadataConfiguration()
        {
            return new XmlMetadataSettings
            {
                MetadataPath = ExistingFieldsBasePath
            };
        }

        public bool CustomActionEnabled { get; set; }
        public bool CustomActionSubFolders { get; set; }
        public string CustomActionButtonName { get; set; }
        public string CustomActionDirectory { get; set; }
        public string CustomActionButtonStyle { get; set; }
        public string CustomActionButtonIcon { get; set; }
    }

    [XmlInclude(typeof(UploadConfiguration))]
    [XmlInclude(typeof(DirectoryConfiguration))]
    public abstract class SubmitConfiguration
    {
        /// <summary>
        /// The type string comes from the subclass and is not written to XML. XmlInclude lets the
        /// serializer carry the concrete class.
        /// </summary>
        [XmlIgnore] public abstract string Type { get; }
    }

    public class UploadConfiguration : SubmitConfiguration
    {
        protected internal const string _Type = "upload";
        public string Integration { get; set; }
        public UploadConfigurationSettings Settings { get; set; }
        public override string Type => _Type;
    }

    public class UploadConfigurationSettings
    {
        public UploadGlobalSettings GlobalSettings { get; set; }
        /// <summary>
        /// All three setting arrays default to empty rather than null.
        /// </summary>
        public UploadSetting[] BuiltInSettings { get; set; } = new UploadSetting[0];
        public WebAPI.Controllers.ControllerUploadSetting[] CustomSettings { get; set; } = new WebAPI.Controllers.ControllerUploadSetting[0];
        public UploadSetting[] UploadSettings { get; set; } = new UploadSetting[0];
    }

    public class UploadGlobalSettings
    {
        public string Rename { get; set; }
    }

    public class UploadSetting
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
    public class DirectoryConfiguration : SubmitConfiguration
    {
        protected internal const string _Type = "directory";
        public override string Type => _Type;
        /// <summary>
        /// Nullable, so a missing value means "not specified" rather than false.
        /// </summary>
        public bool? SubmitSubfolders { get; set; }
    }

    public class DirectoryGlobalSettings
    {
        public bool Subfolders { get; set; }
    }
}
