/*
 * Opens one log file from App_Data/Logs for reading and returns its stream inside a
 * GetLogFileResponse, which the caller must dispose. A name that matches no file ends in an HTTP
 * 404 exception.
 */
using System.Web.Hosting;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using MediatR;

namespace WelroMex.API.Administration.Logs.Requests.Handlers
{
    public class GetLogFileRequestHandler : IRequestHandler<GetLogFileRequest, GetLogFileResponse>
    {
        private readonly IFileSystem _filesystem;
        private static readonly string LogDirectory = HostingEnvironment.MapPath("~/App_Data/Logs");


        public GetLogFileRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetLogFileResponse> Handle(GetLogFileRequest request, CancellationToken cancellationToken)
        {
            // The requested name is used as a search pattern, and the first matching file is
            // taken.
            var logFile = _filesystem.DirectoryInfo.FromDirectoryName(LogDirectory)
                ?.EnumerateFiles(request.Name)
                .FirstOrDefault();

            if (logFile is null)
            {
                throw new System.Web.HttpException((int)HttpStatusCode.NotFound, "Log not found");
            }

            // FileShare.ReadWrite lets the file be opened while other handles still read or write
            // it.
            return new GetLogFileResponse()
            {
                Log = _filesystem.FileStream.Create(logFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                Name = logFile.Name
            };
        }
    }
}
