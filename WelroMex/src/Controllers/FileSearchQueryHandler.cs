/*
 * MediatR handler that answers a file search by passing the term to the storage repository and
 * turning each hit into a name and id pair. The work runs synchronously and is wrapped in a
 * completed task; the cancellation token is never checked.
 */
using System.Linq;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.Controllers
{
    class FileSearchQueryHandler : IRequestHandler<FileSearchQuery, FileSearchResult[]>
    {
        private readonly IFileStorageRepository _repository;

        public FileSearchQueryHandler(IFileStorageRepository repository)
        {
            _repository = repository;
        }

        public Task<FileSearchResult[]> Handle(FileSearchQuery message, CancellationToken cancellationToken)
        {
            return Task.FromResult(_repository.Find(message.Term)
                .Select(r => new FileSearchResult()
                {
                    Name = ((IBundle)r).Subject.Name,
                    Id = r.Id,
                })
                .ToArray());
        }
    }
}
