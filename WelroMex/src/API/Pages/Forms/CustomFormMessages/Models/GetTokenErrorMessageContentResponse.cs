/*
 * Raw tokenError.html text, or an empty string when the file does not exist.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class GetTokenErrorMessageContentResponse
    {
        public string Content { get; set; }
    }
}
