/*
 * Abstract base for processor modules, each naming a Type and turning a payload into a result.
 */
using System;
using WelroMex.Integrations;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Controllers
{
	public abstract class PageProcessorModule : IPageProcessorModule
	{

		public abstract string Type { get; }

		public abstract IProcessResult Process(IPageProcessorPayload payload);

		protected T CastPayload<T>(IPageProcessorPayload payload) where T: class, IPageProcessorPayload
		{
			// A payload of another class throws here with its runtime type name; a null payload
			// throws NullReferenceException at GetType.
			if (!(payload is T res))
				throw new InvalidOperationException($"Cannot process type of {payload.GetType().FullName} in this processor.");
			return res;
		}
	}
}
