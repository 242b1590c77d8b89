/*
 * These are the request bodies for the WSA submit and cancel routes. Each carries only the id of
 * the scan session to act on.
 */
namespace WelroMex.WebAPI.Controllers.pages
{
    public class PostSubmitWSAPageRequestModel
    {
        public string SessionId { get; set; }
    }

    public class PostCancelWSAPageRequestModel
    {
        public string SessionId { get; set; }
    }
}
