using System;
using System.Collections.Generic;
using System.Linq;
using WelroMex.Models;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;

namespace WelroMex.Controllers
{
    internal static class FindFieldExtensions
    {
        /// <summary>
        ///     Because the Find fields are actually 2 distinct fields and not 1 cohesive one, we need to do a 
        ///     bit of magic to make them appear as 1. There is also the obvious scenario where the administrator
        ///     has duplicated fields on the form (which we're not handling correctly)
        /// </summary>
        public static IEnumerable<Field> MapToFindFields(this IEnumerable<Field> fields)
        {
            // GroupBy reads the whole list when the loop starts, so the inserts and removes below
            // don't disturb the groups.
            var list = fields.ToList();
            // Groups of two or more fields that share a FieldName.
            var nonDistinct = list.NonDistinct(@field => @field.FieldName);

            foreach (var kvp in nonDistinct)
            {
                // Bad Data Case
                var items = kvp.ToList();
                // A group that isn't exactly two fields ends the whole loop, leaving later groups
                // unmerged.
                if (items.Count != 2) break;

                // Unless the pair is exactly one ConnectorSearchField and one BrowseField,
                // one of these is null and the loop ends.
                var search = items.OfType<ConnectorSearchField>().FirstOrDefault();
                var browse = items.OfType<BrowseField>().FirstOrDefault();
                if (search == null || browse == null) break;

                // Pairs from different connector sources also end the loop.
                if (search.ConnectorSource != browse.ConnectorSource) break;

                // Grab the current order in the UI (including the hidden original fields)
                var searchIndex = list.IndexOf(search);
                var browseIndex = list.IndexOf(browse);

                // The two positions let the proxy order its wrapped fields as they appeared.
                var proxy = new IntegrationFindFieldProxy(search, browse, new [] { searchIndex, browseIndex });

                // Replace the elements with our proxy field
                list.Insert(Math.Min(searchIndex, browseIndex), proxy);

                // E.g. search at 3, browse at 5: the proxy goes in at 3, they move to 4 and 6 and
                // are removed, the proxy stays at 3.
                list.Remove(search);
                list.Remove(browse);
            }

            return list;
        }

        private static IEnumerable<IGrouping<TKey, T>> NonDistinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            // Count runs once per group.
            return source.GroupBy(keySelector).Where(g => g.Count() > 1);
        }
    }

    /// <summary>
    ///     Represents a field in the worksheet which can be represented by 2 different <see cref="IntegrationField"/>s
    /// </summary>
    public sealed class IntegrationFindFieldProxy : Field
    {
        /// <summary>
        ///     Blits any key-able object without verification against it's characteristics
        /// </summary>
        /// <param name="searchField">Highest priority</param>
        /// <param name="browseField">Lowest priority</param>
        public IntegrationFindFieldProxy(ConnectorSearchField searchField, BrowseField browseField, int[] order)
        {
            // Keys are list positions, always distinct, so the field that came first becomes
            // Wrapped[0].
            var movement = new Dictionary<int, IntegrationField>
            {
                { order[0], searchField },
                { order[1], browseField }
            }.OrderBy(k => k.Key);
                
            Wrapped = movement.Select(v => v.Value).ToArray();

            // The earlier field supplies the name, order and summary flag shown for the pair.
            var master = Wrapped.First();
            this.DisplayName = master.DisplayName;
            this.FieldName = master.FieldName;
            this.DisplayOrder = master.DisplayOrder;
            this.ShowInSummary = master.ShowInSummary;
        }

        public IEnumerable<IntegrationField> Wrapped { get; }

        public override ItemMetaDataField ToItemMetaDataField()
        {
            // The pair is reported as a single editable Find field.
            return new ItemMetaDataField
            {
                DisplayName = DisplayName,
                FieldName = FieldName,
                CanEdit = true,
                FieldType = Helpers.FieldTypes.Find,
                DisplayOrder = DisplayOrder,
                ShowInSummary = this.ShowInSummary
            };
        }
    }
}
