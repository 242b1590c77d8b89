using WelroMex.New_Business.Types.Form.Bundle;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
    /// <summary>
    /// Factory contract that specifies the creation of instances of <see cref="IOutputGenerator"/>
    /// </summary>
    public interface IOutputGeneratorFactory
    {
        /// <summary>
        /// When implemented in a derived class, return an instance of <see cref="IOutputGenerator"/>
        /// </summary>
        /// <param name="configuration">A configuration to use to construct the object</param>
        /// <returns>An instance of <see cref="IOutputGenerator"/> that will operate on a <see cref="IBundle"/></returns>
        IOutputGenerator Create(IOutputGeneratorConfiguration configuration);
    }
    
}
