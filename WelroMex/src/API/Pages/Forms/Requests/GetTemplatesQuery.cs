/*
 * Parameterless MediatR request that is answered with an array of PageTemplatesModel.
 */
using WelroMex.API.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetTemplatesQuery : IRequest<PageTemplatesModel[]>
    {
    }
}
