/*
 * Echoes the exact text that was just written to tokenError.html.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class SetTokenErrorMessageContentResponse
    {
        public string Content { get; set; }
    }
}
