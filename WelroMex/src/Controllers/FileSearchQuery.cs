using MediatR;

namespace WelroMex.Controllers
{
    /// <summary>
    /// Looks for stored files whose subject name contains the term.
    /// </summary>
    public class FileSearchQuery : IRequest<FileSearchResult[]>
    {
        public FileSearchQuery(string term)
        {
            Term = term;
        }

        public string Term { get; }
    }
}
