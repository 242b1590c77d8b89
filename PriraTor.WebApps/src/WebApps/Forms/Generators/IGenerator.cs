using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Output;

namespace PriraTor.WebApps.Forms.Generators
{
    /// <summary>
    /// The configuration of an artefact that a submission generates from its form, such as its PDF.
    /// </summary>
    public interface IGenerator
    {
        string TypeId { get; }
    }

    /// <summary>
    /// Generates the artefact of a generator configuration into the bundle of the context.
    /// </summary>
    public interface IGeneratorStrategy
    {
        Task Generate(IGenerator generator, OutputStrategyContext context);
    }
}
