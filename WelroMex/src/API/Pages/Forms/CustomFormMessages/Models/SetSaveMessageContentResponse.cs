/*
 * Echoes the exact text that was just written to save.html.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class SetSaveMessageContentResponse
    {
        public string Content { get; set; }
    }
}
