/*
 * Immutable request naming a session and a page key; its handler answers with a bool.
 */
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{ 
    public class DeleteSessionCommand : IRequest<bool>
    {
        public string Session { get; }
        public string PageKey { get; }

        public DeleteSessionCommand(string session, string pageKey)
        {
            Session = session;
            PageKey = pageKey;
        }
    }
}
