/*
 * Groups the metadata fields and their Vue field models under one named, optionally skippable
 * section with help text.
 */
using WelroMex.Models.Shared;
using WelroMex.Types.Helpers;

namespace WelroMex.Models.DFA
{
    public class SectionModel
    {
        public ItemMetaDataField[] Fields { get; set; }
        public VueFieldModel[] VueFields { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public bool Optional { get; set; }
        public string Helptext { get; set; }
    }
}
