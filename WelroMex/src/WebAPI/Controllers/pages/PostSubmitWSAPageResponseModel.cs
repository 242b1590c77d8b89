/*
 * The response body for a WSA submit. It carries the link to the generated PDF.
 */
namespace WelroMex.WebAPI.Controllers.pages
{
    internal class PostSubmitWSAPageResponseModel
    {
        public string GeneratedFileUrl { get; internal set; }
    }
}
