/*
 * Hands out file source services by resolving them from the Autofac component context it was built
 * with.
 */
using Autofac;
using PriraTor.WebApps.FileSource;

namespace WelroMex.Injection
{
    public class FileSourceServiceLocator : IFileSourceServiceLocator
    {
        private readonly IComponentContext _context;

        public FileSourceServiceLocator(IComponentContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The source argument plays no part: every call resolves the same IFileSourceService
        /// registration from the context, whatever TSource is.
        /// </summary>
        public IFileSourceService For<TSource>(TSource source) where TSource : IFileSource
        {
            return _context.Resolve<IFileSourceService>();
        }
    }
}
