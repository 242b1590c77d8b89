/*
 * Asks whether a form, given by id, is public, and answers a boolean.
 */
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class IsPublicForm : IRequest<bool>
    {
        public string FormId { get; }

        public IsPublicForm(string formId)
        {
            FormId = formId;
        }
    }
}
