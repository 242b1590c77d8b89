/*
 * Wraps a page's field list and, on each enumeration, yields it again with older connector search
 * and browse fields merged into IntegrationFindField objects. The list is copied and then walked
 * in order. At a search or browse field, it gathers every such field with the same name and
 * source, takes the first of each kind, marks both as merged, and yields one field built by
 * convert from the field met first. Merged fields are skipped when they come up later, and every
 * other field passes through unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields.Integration;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Enumerates a page's fields with the older find fields replaced: a search field and a browse
    /// field of the same name and source (or either one alone) become one IntegrationFindField, at
    /// the place of the first of them. Every other field is passed through as it is.
    /// </summary>
    public class FindFieldConverterDecorator : IEnumerable<Field>
    {
        private readonly IEnumerable<Field> _fields;

        public FindFieldConverterDecorator(IEnumerable<Field> fields)
        {
            _fields = fields ?? Enumerable.Empty<Field>();
        }

        public IEnumerator<Field> GetEnumerator()
        {
            // Copied so the whole list can be searched for partners while it is walked, and so the
            // source is read only once per enumeration.
            var list = _fields.ToList();
            var converted = new HashSet<Field>();

            foreach (var field in list)
            {
                if (converted.Contains(field))
                {
                    continue;
                }

                if (!(field is ConnectorSearchField) && !(field is BrowseField))
                {
                    yield return field;
                    continue;
                }

                var source = ((IntegrationField)field).ConnectorSource;
                // Example: a search field and a browse field both named Customer with source A
                // merge into one field. A browse field named Customer with source B does not match
                // them and later yields its own merged field.
                var pair = list.Where(f => f.FieldName == field.FieldName &&
                                           (f is ConnectorSearchField || f is BrowseField) &&
                                           ((IntegrationField)f).ConnectorSource == source)
                               .ToList();
                var search = pair.OfType<ConnectorSearchField>().FirstOrDefault();
                var browse = pair.OfType<BrowseField>().FirstOrDefault();
                converted.Add(search);
                converted.Add(browse);

                yield return convert(field, search, browse);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Name, display and validation flags come from the field met first, and DefaultView is
        /// browse only when that field was the browse one. A kind with no field gets default
        /// settings, with Enabled false.
        /// </summary>
        private static IntegrationFindField convert(Field first, ConnectorSearchField search, BrowseField browse)
        {
            return new IntegrationFindField
            {
                FieldName = first.FieldName,
                DisplayName = first.DisplayName,
                DisplayOrder = first.DisplayOrder,
                ShowInSummary = first.ShowInSummary,
                Disabled = first.Disabled,
                ValidationMandatory = first.ValidationMandatory,
                IntegrationId = ((IntegrationField)first).ConnectorSource,
                DefaultView = first is BrowseField ? "browse" : "search",
                Browse = browse == null
                    ? new BrowseSettings()
                    : new BrowseSettings
                    {
                        Enabled = true,
                        ActionId = browse.ConnectorAction,
                        Settings = browse.Settings,
                        DefaultContainer = browse.DefaultContainer,
                        Display = new BrowseDisplay
                        {
                            RestrictShown = browse.RestrictFields,
                            DefaultShown = browse.DefaultShown
                        }
                    },
                Search = search == null
                    ? new SearchSettings()
                    : new SearchSettings
                    {
                        Enabled = true,
                        ActionId = search.ConnectorAction,
                        Settings = search.Settings,
                        Display = new SearchDisplay
                        {
                            RestrictShown = search.RestrictFields,
                            DefaultShown = search.DefaultShown
                        }
                    }
            };
        }
    }
}
