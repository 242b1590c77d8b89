/*
 * A detail column whose Type tag is always "action".
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class ActionColumn : VueDetailColumn
    {
        public override string Type => "action";
    }
}
