/*
 * A single Content string that answers a notification HTML content request.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetNotificationHtmlContentResponse
    {
        public string Content { get; set; }
    }
}
