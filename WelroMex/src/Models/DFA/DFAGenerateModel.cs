/*
 * Holds the data for generating a DFA form: the page settings, its metadata fields, a session
 * value, the submit action and the fields grouped into sections.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Shared;
using WelroMex.Types.Helpers;

namespace WelroMex.Models.DFA
{
    public class DFAGenerateModel
    {
        public DFAPage PageBase { get; set; }
        public IList<ItemMetaDataField> Fields { get; set; }
        public string Session { get; set; }
        public string SubmitAction { get; set; }
        public IEnumerable<VueFieldModel> VueFields { get; set; }
        public SectionModel[] Sections { get; set; }
    }
}
