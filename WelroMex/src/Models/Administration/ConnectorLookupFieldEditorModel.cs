/*
 * Pairs a connector lookup field with the select list of connector sources offered for it.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace WelroMex.Models.Administration
{
    public class ConnectorLookupFieldEditorModel
    {
        public ConnectorLookupFieldModel Field { get; set; }
        public IEnumerable<SelectListItem> ConnectorSources { get; set; }
    }
}
