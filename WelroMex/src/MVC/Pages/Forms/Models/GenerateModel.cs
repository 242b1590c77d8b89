/*
 * GenerateModel and SectionModel are plain property bags with no logic. GenerateModel carries a
 * form page's page, session, referrer, embedding, token, public, styling, rejection and payment
 * state. SectionModel describes one section of fields with its name, id, optional flag and help
 * text.
 */
using PriraTor.WebApps.Payments;
using WelroMex.MVC.Models.Shared.Page;

namespace WelroMex.MVC.Pages.Forms.Models
{
    public class GenerateModel
    {
        public PageModel Page { get; internal set; }
        public SessionModel Session { get; set; }
        public string RefererUrl { get; set; }
        public bool IsEmbedded { get; set; }
        public bool RequireToken { get; set; }
        /// <summary>
        /// Starts true, so a model on which no token check ran reads as valid.
        /// </summary>
        public bool TokenValid { get; set; } = true;
        public bool IsPublic { get; set; }
        public string CssUrl { get; set; }
        public RejectionModel Rejection { get; set; }
        public PaymentModel Payment { get; set; }
    }

    public class SectionModel
    {
        public WelroMex.Models.Shared.ItemMetaDataField[] Fields { get; set; }
        public WelroMex.MVC.Forms.Fields.Vue.VueFieldModel[] VueFields { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public bool Optional { get; set; }
        public string Helptext { get; set; }
    }
}
