/*
 * Deletes one application key, by id, for the current user. The handler needs an authenticated
 * caller. It searches every key the key service returns, and deletes a key only when its owner
 * matches the caller's identity name. A missing key and a key owned by someone else both raise the
 * same KeyNotFoundException, so a caller cannot tell whether a key exists under another account.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Authentication.ApplicationKeys;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Account.Applications
{
    public class DeleteApplicationKeyCommand : IRequest 
    {
        public string KeyId { get; }
        
        public DeleteApplicationKeyCommand(string keyId)
        {
            KeyId = keyId;
        }
    }

    public class DeleteApplicationKeyCommandHandler : IRequestHandler<DeleteApplicationKeyCommand>
    {
        private readonly IPrincipal _user;
        private readonly IApplicationKeyManagerService _keyService;
        private readonly ILogger _logger;

        public DeleteApplicationKeyCommandHandler(IPrincipal user, IApplicationKeyManagerService keyService, ILogger logger)
        {
            _user = user;
            _keyService = keyService;
            _logger = logger;
        }
        
        public Task<Unit> Handle(DeleteApplicationKeyCommand message, CancellationToken ct)
        {
            if (!_user.Identity.IsAuthenticated)
            {
                throw new UnauthorizedAccessException();
            }
            
            // This is a linear scan over all stored keys, and the first key whose id equals the
            // requested id is used.
            var key = _keyService.GetKeys().FirstOrDefault(applicationKey => applicationKey.Id == message.KeyId);

            if (key == null)
            {
                throw new KeyNotFoundException(message.KeyId);
            }
            
            // An owner mismatch is reported as not found, just like an absent key, and the real
            // reason shows only in the debug log.
            if (key.User != _user.Identity.Name)
            {
                _logger.Debug("User {user} not allowed to access key {key}", _user, message.KeyId);
                throw new KeyNotFoundException(message.KeyId);
            }
            
            _keyService.Delete(key.Id);

            // Unit.Task is a completed task that carries MediatR's Unit value, which is the result
            // of a request with no return value.
            return Unit.Task;
        }
    }

    /// <summary>
    /// Carries the id that was asked for, so an exception filter or a caller can report which key
    /// was not found. No message is passed to the base exception.
    /// </summary>
    public class KeyNotFoundException : Exception
    {
        public string KeyId { get; }

        public KeyNotFoundException(string KeyId)
        {
            this.KeyId = KeyId;
        }
    }
}
