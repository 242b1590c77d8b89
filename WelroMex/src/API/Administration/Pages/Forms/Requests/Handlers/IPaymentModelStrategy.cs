/*
 * Contract for asynchronously processing a payments model from a form.
 */
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.Forms.Models;

namespace WelroMex.API.Administration.Pages.Forms.Requests.Handlers
{
    internal interface IPaymentModelStrategy
    {
        Task Process(Models.Payments model);
    }
}
