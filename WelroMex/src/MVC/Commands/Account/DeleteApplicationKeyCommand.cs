using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace WelroMex.MVC.Commands.Account
{
    /// <summary>
    /// Deletes one of the current user's application keys; the Web API command of the same name
    /// does the work, so a key that is missing or not the user's is refused there.
    /// </summary>
    public class DeleteApplicationKeyCommand : IRequest
    {
        public DeleteApplicationKeyCommand(string keyId)
        {
            KeyId = keyId;
        }

        public string KeyId { get; }
    }

    internal class DeleteApplicationKeyCommandHandler : AsyncRequestHandler<DeleteApplicationKeyCommand>
    {
        private readonly IMediator _mediator;

        public DeleteApplicationKeyCommandHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        protected override Task Handle(DeleteApplicationKeyCommand request, CancellationToken cancellationToken)
        {
            return _mediator.Send(new WebAPI.Commands.Account.Applications.DeleteApplicationKeyCommand(request.KeyId), cancellationToken);
        }
    }
}
