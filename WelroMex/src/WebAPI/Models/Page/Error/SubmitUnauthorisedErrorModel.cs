namespace WelroMex.WebAPI.Models.Page.Error
{
    /// <summary>
    /// The answer when the integration a page uploads to refuses the user; Message carries the
    /// integration's reason.
    /// </summary>
    public class SubmitUnauthorisedErrorModel : ErrorModel
    {
        public override string Type => "SubmitUnauthorised";

        public string SubmitType { get; set; }

        public string UploadIntegrationId { get; set; }

        public string UploadIntegrationName { get; set; }
    }
}
