/*
 * Abstract base for test helpers that asynchronously build a DbContext of type TContext and free
 * their resources in Dispose; subclasses supply both.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace PriraTor.Libraries.Testing.Shared.Builders
{
    public abstract class DbContextBuilder<TContext> : IDisposable where TContext : DbContext
    {
        public abstract void Dispose();
        public abstract Task<TContext> Build();
    }
}
