/*
 * License terms for one module: a page limit plus enabled and licensed flags.
 */
namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IModuleLicense
    {
        IModule Module { get; }
        int MaxPages { get; }
        bool Enabled { get; }
        bool Licensed { get; }
    }
}
