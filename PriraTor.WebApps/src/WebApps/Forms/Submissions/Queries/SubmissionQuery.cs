/*
 * Reads one submission and its form from the read model. The handler opens its own context and
 * finds the submission record by id, then the form record it names. It maps both into the internal
 * Submission type, turning the stored status number into SubmissionStatus and the creation time
 * into UTC through FormMapping.Utc. Callers see it only as ISubmission.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Submissions.Queries
{
    /// <summary>
    /// The stored int is cast straight to this enum, so members map by position: 0 Waiting, 1
    /// Submitting, 2 Complete, 3 Failed. Reordering them changes how existing records read.
    /// </summary>
    public enum SubmissionStatus
    {
        /// <summary>
        /// Handed in; not yet started, for example while its payment is made.
        /// </summary>
        Waiting,
        Submitting,
        Complete,
        Failed
    }

    /// <summary>
    /// A submission of a form as the read model holds it.
    /// </summary>
    public interface ISubmission
    {
        Guid Id { get; }
        SubmissionStatus Status { get; }
        Guid? PaymentId { get; }

        /// <summary>
        /// When the form was handed in.
        /// </summary>
        DateTimeOffset Timestamp { get; }

        Form Form { get; }
    }

    /// <summary>
    /// Filled only by the handler's object initializer and handed out as ISubmission.
    /// </summary>
    internal class Submission : ISubmission
    {
        public Guid Id { get; set; }
        public SubmissionStatus Status { get; set; }
        public Guid? PaymentId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public Form Form { get; set; }
    }

    /// <summary>
    /// One submission with its form; null when there is none.
    /// </summary>
    public class SubmissionQuery : IRequest<ISubmission>
    {
        public SubmissionQuery(Guid submissionId)
        {
            SubmissionId = submissionId;
        }

        public Guid SubmissionId { get; }
    }

    public class SubmissionQueryHandler : IRequestHandler<SubmissionQuery, ISubmission>
    {
        private readonly string _connectionString;

        public SubmissionQueryHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<ISubmission> Handle(SubmissionQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                // No record means a null result before any form lookup.
                var record = await context.Submissions.AsNoTracking().FirstOrDefaultAsync(s => s.Id == request.SubmissionId, cancellationToken);
                if (record == null)
                    return null;

                // The form is loaded with a second query by the record's FormId. Both the form
                // record and the open context go to FormMapping.ToForm before the context is
                // disposed.
                var form = await context.Forms.AsNoTracking().FirstOrDefaultAsync(f => f.Id == record.FormId, cancellationToken);
                return new Submission
                {
                    Id = record.Id,
                    Status = (SubmissionStatus)record.Status,
                    PaymentId = record.PaymentId,
                    Timestamp = FormMapping.Utc(record.Created),
                    Form = await FormMapping.ToForm(context, form, cancellationToken)
                };
            }
        }
    }
}
