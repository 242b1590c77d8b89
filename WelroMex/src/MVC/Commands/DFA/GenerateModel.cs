/*
 * Result of GenerateCommand. SubmitAction, EditingTemplate, CanSave, Sections and Page can be set
 * only inside this assembly, while VueFields, Fields and OpenAction have public setters.
 */
using System.Collections.Generic;
using WelroMex.Models.DFA;
using WelroMex.Models.Shared;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.Types.Helpers;

namespace WelroMex.MVC.Commands.DFA
{
    public class GenerateModel
    {
        public string SubmitAction { get; internal set; }
        public bool EditingTemplate { get; internal set; }
        public bool CanSave { get; internal set; }
        public IEnumerable<SectionModel> Sections { get; internal set; }
        public PageModel Page { get; internal set; }
        public IEnumerable<VueFieldModel> VueFields { get; set; }
        public IList<ItemMetaDataField> Fields { get; set; }
        public string OpenAction { get; set; }
    }
}
