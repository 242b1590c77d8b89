/*
 * Creates output generators by resolving them from the Autofac container, using the
 * configuration's Type string as the registration name.
 */
using Autofac;
using System;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
	internal class OutputGeneratorFactory : IOutputGeneratorFactory
	{
		private IComponentContext _context;

		public OutputGeneratorFactory(IComponentContext context)
		{
			this._context = context;
		}

		public IOutputGenerator Create(IOutputGeneratorConfiguration configuration)
		{
			// TypedParameter matches on the configuration's runtime class, such as
			// PdfGeneratedOutputConfiguration, not on the interface.
			return _context.ResolveNamed<IOutputGenerator>(configuration.Type, new TypedParameter(configuration.GetType(), configuration));
		}
	}
}
