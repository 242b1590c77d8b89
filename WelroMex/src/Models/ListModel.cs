/*
 * Declares ListModel with no members, so it carries no data.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.MVC.Pages.Indexing.Models;
using WelroMex.Pages.RIA;

namespace WelroMex.Models
{
    public class ListModel
    {

    }

}
