/*
 * Lists the .log files in App_Data/Logs through an IFileSystem abstraction and maps each one to a
 * LogModel with a human-readable size. If the folder is missing, the result is an empty sequence
 * rather than an error.
 */
using System.Web.Hosting;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Logs.Models;
using Humanizer;
using MediatR;
using System.IO.Abstractions;

namespace WelroMex.API.Administration.Logs.Requests.Handlers
{
    public class GetLocalLogsRequestHandler : IRequestHandler<GetLocalLogsRequest, IEnumerable<LogModel>>
    {
        private readonly IFileSystem _filesystem;
        /// <summary>
        /// Resolved once per type from the hosting environment, the first time the type is used.
        /// </summary>
        private static readonly string LogDirectory = HostingEnvironment.MapPath("~/App_Data/Logs");

        public GetLocalLogsRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<IEnumerable<LogModel>> Handle(GetLocalLogsRequest request, CancellationToken cancellationToken)
        {
            var directoryInfo = _filesystem.DirectoryInfo.FromDirectoryName(LogDirectory);
            if (!directoryInfo.Exists) return Enumerable.Empty<LogModel>();

            // This is deferred LINQ, so the folder is only read when the caller enumerates the
            // result. Files come in reverse name order, so "b.log" precedes "a.log".
            return directoryInfo.EnumerateFiles("*.log")
                .OrderByDescending(info => info.Name)
                .Select(mapLog);
        }

        private LogModel mapLog(IFileInfo file)
        {
            // Humanizer formats the length with two decimals and a unit, so 2048 bytes becomes
            // "2.00 KB".
            return new LogModel()
            {
                Name = file.Name,
                Size = file.Length.Bytes().Humanize("0.00"),
                FilePath = file.Name,
                LastModified = file.LastWriteTime
            };
        }
    }
}
