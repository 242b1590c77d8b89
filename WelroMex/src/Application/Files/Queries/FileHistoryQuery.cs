/*
 * Builds a file's event history for display. A query carries the file's Guid, and the handler
 * loads that file from storage. It projects each history entry into an event model with name,
 * timestamp and user, and returns those events with the file's subject name.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement;
using MediatR;
using NodaTime;

namespace WelroMex.Application.Files.Queries
{
    public class FileHistoryQuery : IRequest<FileHistoryModel> {
        public FileHistoryQuery(string fileId) {
            // Guid.Parse throws FormatException for text that is not a Guid, so a malformed id
            // fails here before any handler runs.
            FileId = Guid.Parse(fileId);
        }

        public Guid FileId {get;}
    }

    internal class FileHistoryQueryHandler : IRequestHandler<FileHistoryQuery, FileHistoryModel>{
        private readonly  IFileStorageRepository _fileRepository;

        public FileHistoryQueryHandler(IFileStorageRepository fileRepository) {
            _fileRepository = fileRepository;
        }

        public Task<FileHistoryModel> Handle(FileHistoryQuery message, System.Threading.CancellationToken cancellationToken) {
            var file = _fileRepository.Get(message.FileId);

            // The work is synchronous, and the finished model is wrapped in a completed task.
            return Task.FromResult(
                new FileHistoryModel {
                    Events = file.History.Select(e => {
                        return new FileHistoryEventModel {
                            Name = e.Type, Timestamp = e.Timestamp,
                            User = e.User ?? "PriraTor WebApps Service"
                        };
                    }).ToArray(),
                    Name = file.Subject.Name
                });
        }
    }

    public class FileHistoryModel {
        public string Name { get; set; }
        public FileHistoryEventModel[] Events { get; set; }
    }

    public class FileHistoryEventModel {
        public Instant Timestamp { get; set; }
        public string Name { get; set; }
        public string User { get; set; }
    }
}
