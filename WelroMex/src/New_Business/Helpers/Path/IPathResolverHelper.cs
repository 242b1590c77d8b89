/*
 * Turns a path string into its resolved form through a single Resolve method.
 */
using WelroMex.Models.Settings;
using WelroMex.Models.Settings.Shared;
using WelroMex.New_Business.Types;
using Microsoft.Win32.SafeHandles;


namespace WelroMex.New_Business.Helpers.Path
{
    public interface IPathResolverHelper
    {
         string Resolve (string path);
    }
}
