/*
 * Holds a page's success message content as a single string.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class GetSuccessMessageContentResponse
    {
        public string Content { get; set; }
    }
}
