/*
 * Chooses the output strategy for a form generator by its runtime type. PDF generators go to a
 * PdfGeneratorStrategy resolved from the container on each call, and any other generator raises
 * ArgumentOutOfRangeException.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Generators;
using PriraTor.WebApps.Forms.Generators.PDF;
using PriraTor.WebApps.Forms.Output;

namespace WelroMex.Injection.Pages.Forms
{
    public class AutofacGeneratorStrategySelector : IGeneratorStrategy
    {
        private readonly IComponentContext _context;

        public AutofacGeneratorStrategySelector(IComponentContext context)
        {
            _context = context;
        }

        public async Task Generate(IGenerator generator, OutputStrategyContext context)
        {
            if (generator is IPdfGenerator)
            {
                await _context.Resolve<PdfGeneratorStrategy>().Generate(generator, context);
                return;
            }

            // Reached for every generator that is not an IPdfGenerator, including a null
            // generator.
            throw new ArgumentOutOfRangeException();
        }
    }
}
