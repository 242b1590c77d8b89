/*
 * Plain settable strings for a receipt view, with no logic or checks.
 */
namespace WelroMex.MVC.Models.DFA
{
    public class RecieptModel
    {
        public string PageName { get; set; }
        public string CreateNew { get; set; }
        public string ArtifactLink { get; set; }
        public string ReferenceCode { get; set; }
    }
}
