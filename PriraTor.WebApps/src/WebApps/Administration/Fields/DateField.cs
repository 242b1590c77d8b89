namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A date, limited by fixed dates, by other date fields plus an offset, or to past or future
    /// dates.
    /// </summary>
    public class DateField : CustomField
    {
        public DateField()
        {
            FieldType = FieldTypes.Date;
        }

        public string Format { get; set; } = "dd/mm/yyyy";
        public bool PastDatesOnly { get; set; }
        public bool FutureDatesOnly { get; set; }
        public bool DefaultToday { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartDateFieldId { get; set; }
        public string StartDateOffset { get; set; }
        public string EndDateFieldId { get; set; }
        public string EndDateOffset { get; set; }
    }
}
