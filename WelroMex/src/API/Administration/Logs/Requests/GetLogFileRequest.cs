/*
 * A request for one log by name, plus its response, which owns the opened stream. Disposing the
 * response disposes that stream, and a null stream is skipped.
 */
using System;
using System.IO;
using MediatR;

namespace WelroMex.API.Administration.Logs.Requests
{
    public class GetLogFileRequest: IRequest<GetLogFileResponse>
    {
        public string Name { get; }

        public GetLogFileRequest(string name)
        {
            Name = name;
        }
    }

    public class GetLogFileResponse : IDisposable
    {
        public Stream Log { get; set; }
        public string Name { get; set; }

        public void Dispose()
        {
            Log?.Dispose();
        }
    }
}
