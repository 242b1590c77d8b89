/*
 * Splits an ordered field list into sections, starting a new section at each page separator field.
 * Fields before the first separator go into a section named "Start"; a separator in first place
 * names the first section instead. Null input, or input with no separator, returns null rather
 * than an empty list.
 */
namespace WelroMex.New_Business.Helpers
{
    using global::System.Collections.Generic;
    using global::System.Linq;

    using static Models.Settings.AppPages.DFAPage;
    using Models.Settings.Fields;

    public class SectionExtractor
    {
        public List<Section> Extract(IEnumerable<Field> fields)
        {
            if (fields == null)
            {
                return null;
            }

            // Materializes the sequence once, because it is enumerated several times below.
            var enumerable = fields as Field[] ?? fields.ToArray();
            var list = enumerable.OfType<PageSeperator>().ToList();
            // If there are no sections, don't do so
            if (!list.Any())
            {
                return null;
            }

            var result = new List<Section>();

            var startSeperator = enumerable.First() as PageSeperator;
            var firstSection = startSeperator != null
                ? new Section(startSeperator.DisplayName, startSeperator.FieldName) { Helptext = startSeperator.HelpText, Optional = startSeperator.Optional }
                : new Section("Start");
            var current = firstSection;
            // For [A, Sep1, B] the result is Start{A}, Sep1{B}; for [Sep1, A, Sep2] it is Sep1{A},
            // Sep2{}, since a trailing separator still yields an empty section.
            foreach (var field in enumerable.Skip(startSeperator == null ? 0 : 1))
            {
                if (field is PageSeperator pageSeperator)
                {
                    result.Add(current);
                    current = new Section(pageSeperator.DisplayName, pageSeperator.FieldName) { Optional = pageSeperator.Optional, Helptext = pageSeperator.HelpText };
                }
                else
                {
                    current.Fields.Add(field);
                }
            }

            result.Add(current);

            return result;
        }

        /// <summary>
        /// Unlike Extract, this throws on null input instead of returning null.
        /// </summary>
        public bool HasSections(IEnumerable<Field> pageFields) => pageFields.OfType<PageSeperator>().Any();
    }
}
