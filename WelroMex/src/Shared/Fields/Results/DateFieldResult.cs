using PriraTor.WebApps.Administration.Fields;
using System;

namespace WelroMex.Shared.Fields.Results
{
    public sealed class DateFieldResult : BaseFieldResult<DateField>
    {
        public DateFieldResult(DateField field) : base(field) { }
        /// <summary>
        /// These members hide the base ones with new, so a BaseFieldResult reference sees the base
        /// Type and Value. Type is always Date here.
        /// </summary>
        public new FieldTypes? Type => FieldTypes.Date;
        public new DateTime? Value { get; internal set; }
        public string TextValue { get; internal set; }
    }
}
