/*
 * Flattens a DateField into a serializable model whose "type" is always "custom". The constructor
 * copies validation, formatting, default and date-range settings straight from the field. Id and
 * name come from the VueFieldModel base. ExistingValue is the one member the constructor leaves
 * alone, so it stays null until a caller assigns it.
 */
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.MVC.Forms.Fields.Vue
{
    [DataContract]
    internal class VueDateFieldModel : VueFieldModel
    {
        [DataMember(Name = "type")]
        public override string Type { get; } = "custom";

        public VueDateFieldModel(DateField field) : base(field)
        {
            // Each assignment is a plain copy with no conversion, so null strings on the field
            // serialize as null. Required takes the field's ValidationMandatory flag.
            Required = field.ValidationMandatory;
            ValidationMessage = field.ValidationMessage;
            ValidationRegex = field.ValidationRegex;
            DefaultValue = field.DefaultValue;
            Format = field.Format;
            ValidationRegexMessage = field.ValidationRegexMessage;
            // The field's FieldValue is carried under the "values" key.
            Values = field.FieldValue;
            PastDatesOnly = field.PastDatesOnly;
            FutureDatesOnly = field.FutureDatesOnly;
            DefaultToday = field.DefaultToday;
            // Range bounds come in two forms: fixed dates (StartDate and EndDate) and ids of other
            // fields (StartDateFieldId and EndDateFieldId), each paired with an offset. All of
            // them are passed on as strings, unparsed.
            StartDate = field.StartDate;
            EndDate = field.EndDate;
            StartDateFieldId = field.StartDateFieldId;
            EndDateFieldId = field.EndDateFieldId;
            StartDateOffset = field.StartDateOffset;
            EndDateOffset = field.EndDateOffset;
        }
        
        [DataMember(Name = "required")]
        public bool Required { get; private set; }
        
        [DataMember(Name = "validationMessage")]
        public string ValidationMessage { get; private set; }
        
        [DataMember(Name = "validationRegex")]
        public string ValidationRegex { get; private set; }
        
        [DataMember(Name = "validationRegexMessage")]
        public string ValidationRegexMessage { get; private set; }
        
        /// <summary>
        /// Not filled by the constructor; a caller sets it after construction.
        /// </summary>
        [DataMember(Name = "existingValue")]
        public string ExistingValue { get; set; }
        
        [DataMember(Name = "values")]
        public string Values { get; set; }
        
        [DataMember(Name = "defaultValue")]
        public string DefaultValue { get; set; }
        [DataMember(Name = "format")]
        public string Format { get; set; }
        
        [DataMember(Name = "pastDatesOnly")]
        public bool PastDatesOnly { get; set; }

        [DataMember(Name = "futureDatesOnly")]
        public bool FutureDatesOnly { get; set; }

        [DataMember(Name = "startDate")]
        public string StartDate { get; set; }
        
        [DataMember(Name = "endDate")]
        public string EndDate { get; set; }
        
        [DataMember(Name = "startDateFieldId")]
        public string StartDateFieldId { get; set; }
        
        [DataMember(Name = "endDateFieldId")]
        public string EndDateFieldId { get; set; }
        
        [DataMember(Name = "defaultToday")]
        public bool DefaultToday { get; set; }
        
        [DataMember(Name = "startDateOffset")]
        public string StartDateOffset { get; set; }
        
        [DataMember(Name = "endDateOffset")]
        public string EndDateOffset { get; set; }
    }
}
