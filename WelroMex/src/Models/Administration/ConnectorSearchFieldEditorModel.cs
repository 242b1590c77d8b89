using System.Collections.Generic;
using System.Web.Mvc;

namespace WelroMex.Models.Administration
{
    /// <summary>
    /// Holds the search field together with the select lists for its connector source and action
    /// dropdowns.
    /// </summary>
    public class ConnectorSearchFieldEditorModel
    {
        public ConnectorSearchFieldModel Field { get; set; }

        public IEnumerable<SelectListItem> ConnectorSources { get; set; }

        public IEnumerable<SelectListItem> ConnectorActions { get; set; }
    }
}
