/*
 * Date field model with validation, default and read-only settings, and start and end limits given
 * as dates, field ids or offsets, all held as strings.
 */
using System;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class DateField : Field
    {
	    public const string TypeId = "datetime";

	    public override string Type { get; } = TypeId;

	    public string ValidationMessage { get; set; }

	    public string Regex { get; set; }

	    public string RegexMessage { get; set; }

	    public string Values { get; set; }

	    public string Default { get; set;}

	    public bool ReadOnly { get; set; }

	    public bool Hidden { get; set; }

	    public bool PastDatesOnly { get; set; }

	    public bool FutureDatesOnly { get; set; }

	    public bool DefaultToday { get; set; }

	    public string StartDate { get; set; }

	    public string EndDate { get; set; }

	    public string StartDateFieldId { get; set; }

	    public string EndDateFieldId { get; set; }

	    public string StartDateOffset { get; set; }

	    public string EndDateOffset { get; set; }
        
        /// <summary>
        /// Defaults to true, as in CustomField, so omitted input makes the date required.
        /// </summary>
        public bool Mandatory { get; set; } = true;

        /// <summary>
        /// Kept as this string whenever input gives no format.
        /// </summary>
        public string Format { get; set; } = "dd/mm/yyyy";
    }
}
