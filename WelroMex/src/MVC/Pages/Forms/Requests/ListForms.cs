/*
 * Parameterless MediatR request whose handler answers with a ListModel.
 */
using WelroMex.MVC.Models.DFA;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class ListForms : IRequest<ListModel>
    {
    }
}
