using System;
using System.Threading.Tasks;
using WelroMex.New_Business.Types.Form.Bundle;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
    /// <summary>
    /// Interface for types capable of generating output artefacts for a <see cref="BundleManager"/>
    /// </summary>
    public interface IOutputGenerator : IDisposable
    {
        /// <summary>
        /// When implmented in a derived class, generates an output artefact for a supplied bundle
        /// </summary>
        /// <param name="bundle">The bundle to operate on</param>
        /// <returns>An <see cref="IOutputGeneratorResult"/> that specifies the result of the method, including the artefact generated if successfuyl</returns>
        Task<IOutputGeneratorResult> Generate(IBundle bundle);

    }
}
