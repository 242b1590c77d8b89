/*
 * Request to export one page by id, answered with a disposable response that holds the export
 * stream and a file name.
 */
using MediatR;

namespace WelroMex.MVC.Pages.Requests
{
    public class ExportPageRequest : IRequest<ExportPageResponse>
    {
        public string Id { get; }

        public ExportPageRequest(string id)
        {
            Id = id;
        }
    }
}
