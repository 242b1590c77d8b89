/*
 * Fetches one payment record by id and maps it with FormMapping.ToPayment, giving null when no
 * record has that id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// One payment of a submission; null when there is none.
    /// </summary>
    public class PaymentQuery : IRequest<Payment>
    {
        public PaymentQuery(Guid paymentId)
        {
            PaymentId = paymentId;
        }

        public Guid PaymentId { get; }
    }

    public class PaymentQueryHandler : IRequestHandler<PaymentQuery, Payment>
    {
        private readonly string _connectionString;

        public PaymentQueryHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<Payment> Handle(PaymentQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                var record = await context.Payments.AsNoTracking().FirstOrDefaultAsync(p => p.Id == request.PaymentId, cancellationToken);
                // The null check stays here because ToPayment reads the record's fields without
                // testing for null.
                return record == null ? null : FormMapping.ToPayment(record);
            }
        }
    }
}
