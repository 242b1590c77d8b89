using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// A forms page: the fields a user fills in, how unfinished forms are kept, and the links
    /// through which the form is shared.
    /// </summary>
    public partial interface IFormsPage : IPage
    {
        IEnumerable<Field> Fields { get; }

        FormSessions Sessions { get; }

        IEnumerable<IFormLink> Links { get; }

        /// <summary>
        /// Base64 encoded style sheet for the form.
        /// </summary>
        string CustomCss { get; }
    }

    public class FormSessions
    {
        public bool EnableSaving { get; set; }

        /// <summary>
        /// Days an unfinished form is kept; 0 keeps it.
        /// </summary>
        public int RetentionDays { get; set; }

        public FormContact Contact { get; set; }
    }

    public class FormContact
    {
        /// <summary>
        /// The field holding the e-mail address of a form filled in by an anonymous user.
        /// </summary>
        public string EmailSource { get; set; }
    }
}
