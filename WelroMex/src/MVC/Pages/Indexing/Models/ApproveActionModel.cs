/*
 * An ActionModel subtype that adds no members of its own.
 */
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class ApproveActionModel : ActionModel
    {
    }
}
