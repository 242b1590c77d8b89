/*
 * Echoes the exact text that was just written to success.html.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class SetSuccessMessageContentResponse
    {
        public string Content { get; set; }
    }
}
