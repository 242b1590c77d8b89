/*
 * Declares FileHistoryModel with no members, so it carries no data.
 */
using WelroMex.MVC.Pages.Indexing.Models;
using PriraTor.WebApps.Indexing.Domain;

namespace WelroMex.Models
{
    public class FileHistoryModel
    {

    }
}
