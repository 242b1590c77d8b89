/*
 * MediatR request that names the local user to delete by username; its handler answers with a
 * string.
 */
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests
{
    public class DeleteLocalUserRequest : IRequest<string>
    {
        public DeleteLocalUserRequest(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }
}
