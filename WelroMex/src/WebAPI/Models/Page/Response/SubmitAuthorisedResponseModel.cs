namespace WelroMex.WebAPI.Models.Page.Response
{
    /// <summary>
    /// The answer when the user may submit from a page: how the page submits and, for an upload,
    /// to which integration.
    /// </summary>
    public class SubmitAuthorisedResponseModel
    {
        public string SubmitType { get; set; }

        public string UploadIntegrationId { get; set; }

        public string UploadIntegrationName { get; set; }
    }
}
