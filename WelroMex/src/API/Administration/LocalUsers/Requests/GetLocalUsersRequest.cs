/*
 * Parameterless MediatR request whose handler answers with a list of LocalUser records.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests
{
    public class GetLocalUsersRequest : IRequest<List<LocalUser>>
    {
    }
}
