using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public partial class DeleteSesssionCommandHandler : IRequestHandler<DeleteSessionCommand,bool>
    {
    }
}
