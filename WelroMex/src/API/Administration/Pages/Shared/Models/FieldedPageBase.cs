/*
 * Page base with a list of field definitions, empty by default rather than null.
 */
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Pages.Shared.Models
{
    public class FieldedPageBase : PageBase
    {
        public Field[] Fields { get; set; } = new Field[0];
    }
}
