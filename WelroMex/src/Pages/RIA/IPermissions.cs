/*
 * Two permission flags: whether routing is allowed and whether the user is a manager.
 */
namespace WelroMex.Pages.RIA
{
    internal interface IPermissions
    {
        bool CanRouteTo { get; }
        bool IsManager { get; }
    }
}
