/*
 * Resolves an observee's query service from the Autofac container by closing
 * IObserveeQueryService<> over the observee's runtime type and casting the result to the
 * non-generic interface.
 */
using Autofac;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Monitoring.Query;

namespace WelroMex.Pages.Monitoring
{
	public class AutofacQueryResolver : IObserveeQueryResolver
	{
		private readonly IComponentContext _ctx;

		public AutofacQueryResolver(IComponentContext ctx)
		{
			_ctx = ctx;
		}

		public IObserveeQueryService For(IObservee obs)
		{
			// GetType gives the runtime type, so a subclass needs its own registration.
			var serviceType = typeof(IObserveeQueryService<>).MakeGenericType(obs.GetType());
			return (IObserveeQueryService)_ctx.Resolve(serviceType);
		}
	}
}
