/*
 * MediatR request that carries an AuthorizationQueryModel; its handler answers with a sequence of
 * AuthorizationEntryModel entries.
 */
using System.Collections.Generic;
using WelroMex.API.Administration.Permissions.Models;
using MediatR;

namespace WelroMex.API.Administration.Permissions.Queries
{
    internal class QueryAuthorizationQuery : IRequest<IEnumerable<AuthorizationEntryModel>>
    {
        public AuthorizationQueryModel Model { get; }

        public QueryAuthorizationQuery(AuthorizationQueryModel model)
        {
            Model = model;
        }
    }
}
