/*
 * Identifies a process action by its string id.
 */
using WelroMex.New_Business.Contexts.Pages;

namespace WelroMex.New_Business.Commands.Pages.Shared.Process
{
    public interface IProcessAction
    {
        string Id { get; }
    }
}
