/*
 * Parameterless MediatR request whose handler lists the log files as LogModel entries.
 */
using System.Collections.Generic;
using WelroMex.API.Administration.Logs.Models;
using MediatR;

namespace WelroMex.API.Administration.Logs.Requests
{
    public class GetLocalLogsRequest: IRequest<IEnumerable<LogModel>>
    {
    }
}
