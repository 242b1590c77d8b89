/*
 * Builds a strongly typed executor instance and exposes it through the untyped interface;
 * subclasses choose which resource and operation pairs they handle.
 */
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authorization.Executors
{
	internal abstract class AbstractPermissionExecutor<TExecutorInstance> : IPermissionExecutor where TExecutorInstance : class, IPermissionExecutorInstance
	{
		public abstract bool Handles(string resource, string operation);
		protected abstract TExecutorInstance createInstance();

		public IPermissionExecutorInstance CreateInstance()
		{
			return createInstance();
		}
	}
}
