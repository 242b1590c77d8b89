/*
 * Resolves the file storage EF Core context from the global container, applies any pending
 * migrations to its database, then disposes the context.
 */
using Autofac;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.Infrastructure
{
    internal static class FileDb
    {
        public static void Bootstrap()
        {
            using var context = Injection.Resolver.Container.Resolve<FileStorageContext>();
            context.Database.Migrate();
        }
    }
}
