/*
 * Response carrying the stylesheet stream, plus a flag telling whether the file was found.
 */
namespace WelroMex.MVC.Partial.Requests
{
    public class GetCustomCssResponse : DataResponse
    {
        public bool Exists { get; } = true;

        public GetCustomCssResponse(bool exists = true)
        {
            Exists = exists;
        }
    }
}
