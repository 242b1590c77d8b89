/*
 * Streams a temporary file as HTTP content. When the content is disposed, the base class closes
 * the stream first and then the temporary file itself is disposed, so the file outlives its open
 * stream.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using WelroMex._Helpers.Filesystem;

namespace WelroMex.WebAPI.Core
{
    public class TemporaryFileContext : StreamContent
    {
        private readonly ITemporaryFile _responseData;
        
        public TemporaryFileContext(ITemporaryFile responseData)
            : base(responseData.Open())
        {
            _responseData = responseData;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _responseData.Dispose();
            }
        }
    }
}
