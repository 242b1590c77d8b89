/*
 * Raw save.html text, which the handler leaves as an empty string when no file exists.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class GetSaveMessageContentResponse
    {
        public string Content { get; set; }
    }
}
