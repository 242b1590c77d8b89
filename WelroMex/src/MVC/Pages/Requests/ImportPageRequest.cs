/*
 * Wraps the stream to import for ImportPageRequestHandler, which returns no value.
 */
using System.IO;
using MediatR;

namespace WelroMex.MVC.Pages.Requests
{
    public class ImportPageRequest : IRequest
    {
        public Stream Payload { get; }

        public ImportPageRequest(Stream payload)
        {
            Payload = payload;
        }
    }
}
