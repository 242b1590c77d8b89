using System.Web.Mvc;

namespace WelroMex.Controllers
{
    /// <summary>
    ///	  Provides all function operations which relate to operator indexing UI-events
    /// </summary>
    /// <remarks>
    ///	  Security Audit Date: 30/03/2017
    /// </remarks>
    public class IndexingController : Controller
    {
    }
}
