/*
 * Field result for an ExistingField: the base class holds the field, and Value can be set only
 * within this assembly.
 */
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Business.Forms.Fields.Results;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class ExistingFieldResult : BaseFieldResult<ExistingField>

    {
        public ExistingFieldResult(ExistingField field) : base(field)
        {
        }

        public string Value { get; internal set; }
    }
}
