/*
 * Looks up forms in the read model by their token. Each handler opens its own FormsReadContext
 * from the connection string and disposes it before returning. find turns a token into a form
 * record, skipping deleted forms and narrowing to one page when one is given.
 * FindFormForTokenQuery maps that record to a Form. GetSavedSession passes the record's id to the
 * session service, which starts a session holding the form's data and attachments.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Sessions.Queries
{
    /// <summary>
    /// The token a form is opened again with; null until the read model holds the form.
    /// </summary>
    public class TokenForFormQuery : IRequest<string>
    {
        public TokenForFormQuery(Guid formId)
        {
            FormId = formId;
        }

        public Guid FormId { get; }
    }

    /// <summary>
    /// The form, not deleted, opened with the token; null when there is none.
    /// </summary>
    public class FindFormForTokenQuery : IRequest<Form>
    {
        public FindFormForTokenQuery(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    /// <summary>
    /// A new session on the form of the page opened with the token; null when there is no such form.
    /// </summary>
    public class GetSavedSession : IRequest<Guid?>
    {
        public GetSavedSession(string pageId, string token)
        {
            PageId = pageId;
            Token = token;
        }

        public string PageId { get; }
        public string Token { get; }
    }

    public class TokenQueryHandlers :
        IRequestHandler<TokenForFormQuery, string>,
        IRequestHandler<FindFormForTokenQuery, Form>,
        IRequestHandler<GetSavedSession, Guid?>
    {
        private readonly string _connectionString;
        private readonly ISessionService _sessions;

        public TokenQueryHandlers(string connectionString, ISessionService sessions)
        {
            _connectionString = connectionString;
            _sessions = sessions;
        }

        /// <summary>
        /// Only the Token column is selected, and FirstOrDefaultAsync yields null when no form has
        /// the id.
        /// </summary>
        public async Task<string> Handle(TokenForFormQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
                return await context.Forms.AsNoTracking().Where(f => f.Id == request.FormId).Select(f => f.Token).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<Form> Handle(FindFormForTokenQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                // A null pageId leaves out the page filter, so a form of any page can match.
                var record = await find(context, request.Token, null, cancellationToken);
                return await FormMapping.ToForm(context, record, cancellationToken);
            }
        }

        public async Task<Guid?> Handle(GetSavedSession request, CancellationToken cancellationToken)
        {
            FormRecord record;
            // The context is disposed before the session is created, so it is not held open while
            // CreateFromForm copies files.
            using (var context = new FormsReadContext(_connectionString))
                record = await find(context, request.Token, request.PageId, cancellationToken);

            if (record == null)
                return null;
            // Each call starts a new session with a new id, even for the same token.
            return await _sessions.CreateFromForm(record.Id, cancellationToken);
        }

        private static Task<FormRecord> find(FormsReadContext context, string token, string pageId, CancellationToken cancellationToken)
        {
            // Status is compared with the int value of FormStatus.Deleted, as the read model
            // stores it.
            var forms = context.Forms.AsNoTracking().Where(f => f.Token == token && f.Status != (int)FormStatus.Deleted);
            if (pageId != null)
                forms = forms.Where(f => f.PageId == pageId);
            return forms.FirstOrDefaultAsync(cancellationToken);
        }
    }
}
