using MediatR;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public abstract class DeleteSavedFormRequestHandler : AsyncRequestHandler<DeleteSavedFormRequest>
    {
    }
}
