/*
 * Plain holder of a module's names, description and id, settable only inside this assembly.
 */
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.New_Core.Types
{
    
    internal class Module : IModule
    {
        public string ShortName { get; internal set; }
        public string FullName { get; internal set; }
        public string Description { get; internal set; }

        public string Id { get; internal set; }
    }
}
