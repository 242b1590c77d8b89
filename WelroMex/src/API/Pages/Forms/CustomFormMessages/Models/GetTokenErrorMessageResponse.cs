/*
 * Rendered token-error message; HasMessage is false when tokenError.html is absent or renders to
 * empty text.
 */
namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models

{
    public class GetTokenErrorMessageResponse
    {
        public string Content { get; set; }

        public bool HasMessage { get; set; }

        public string SaveId { get; set; }
    }
}
