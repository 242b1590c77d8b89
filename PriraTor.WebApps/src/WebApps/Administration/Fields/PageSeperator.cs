using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Starts a new section of a form.
    /// </summary>
    public class PageSeperator : Field
    {
        public bool Optional { get; set; }
        public string HelpText { get; set; }

        /// <summary>
        /// The fields of the section.
        /// </summary>
        public List<Field> Fields { get; set; } = new List<Field>();
    }
}
