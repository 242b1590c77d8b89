/*
 * Echoes the content that was just written to DFA-Dispatch.html.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class SetNotificationHtmlContentResponse
    {
        public string Content { get; set; }
    }
}
