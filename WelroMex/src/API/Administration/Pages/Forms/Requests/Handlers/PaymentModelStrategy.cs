/*
 * Implements IPaymentModelStrategy: Process awaits processSecrets, which returns an already
 * completed task and leaves the payments model unchanged.
 */
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.Forms.Models;

namespace WelroMex.API.Administration.Pages.Forms.Requests.Handlers
{
    class PaymentModelStrategy : IPaymentModelStrategy
    {
        public async Task Process(Models.Payments model)
        {
            await processSecrets(model);
        }

        private Task processSecrets(Models.Payments model)
        {
            return Task.CompletedTask;
        }
    }
}
