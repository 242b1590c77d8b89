/*
 * Rendered save message; HasMessage is false when save.html is missing or renders to empty text.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class GetSaveMessageResponse
    {
        public string Content { get; set; }

        public bool HasMessage { get; set; }

        public string SaveId { get; set; }
    }
}
