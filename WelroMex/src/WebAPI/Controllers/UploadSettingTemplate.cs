/*
 * Response shape for an upload settings template, grouped into custom, built-in and upload
 * settings plus global options.
 */
namespace WelroMex.WebAPI.Controllers
{
    public class UploadSettingTemplate
    {
        /// <summary>
        /// Every array starts empty and Global starts as a blank model, so any group a producer
        /// does not fill serializes as empty instead of null.
        /// </summary>
        public UploadSettingTemplate()
        {
            Custom = new ControllerUploadSetting[0];
            BuiltIn = new ControllerUploadSetting[0];
            Upload = new ControllerUploadSetting[0];
            Global = new UploadGlobalSettingModel();
        }

        public ControllerUploadSetting[] Custom { get; set; }
        public ControllerUploadSetting[] BuiltIn { get; set; }
        public ControllerUploadSetting[] Upload { get; set; }
        public UploadGlobalSettingModel Global { get; set; }
    }

    public class UploadGlobalSettingModel
    {
        public string UploadFileName { get; set; }
    }

    public class ControllerUploadSetting
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool Required { get; set; }
        public string Value { get; set; }
    }
}
