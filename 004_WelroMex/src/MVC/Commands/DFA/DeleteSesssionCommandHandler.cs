using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public partial class DeleteSesssionCommandHandler : ICancellableAsyncRequestHandler<DeleteSessionCommand,bool>
    {
    }
}
