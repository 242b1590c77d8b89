/*
 * Wraps a lookup field model for the editor; each read of Empty returns a new wrapper whose
 * LookupField is null.
 */
namespace WelroMex.Models.Settings.Fields
{
    public class LookupFieldEditorModel
    {
        public LookupFieldEditorModel(LookupFieldModel lookupField)
        {
            this.LookupField = lookupField;
        }

        public LookupFieldModel LookupField { get; private set; }

        public static LookupFieldEditorModel Empty
        {
            get { return new LookupFieldEditorModel(null); }
        }
    }
}
