/*
 * Commits or discards the work collected so far, with an optional correlation id on commit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Common.Infrastructure.Bus
{
    public interface IUnitOfWork
    {
        Task Commit(CancellationToken ct, Guid? correlationId = null);

        void Rollback();
    }
}
