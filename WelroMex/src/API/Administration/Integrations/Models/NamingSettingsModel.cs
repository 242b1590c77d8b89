/*
 * Three naming strings, for the subject, artefacts and attachments, nested in UploadSettingsModel.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class NamingSettingsModel
    {
        public string Subject { get; set; }

        public string Artefacts { get; set; }

        public string Attachments { get; set; }
    }
}
