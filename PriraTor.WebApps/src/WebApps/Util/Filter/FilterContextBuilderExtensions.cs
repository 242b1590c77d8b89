/*
 * Turns request data (the signed-in user, page metadata, a file path, an integration password)
 * into named filter members and adds them to a builder. Each helper wraps the value in
 * FilterPrimitive or FilterObjectData under a fixed member name, and null text becomes empty text
 * so placeholders render empty instead of failing. Metadata goes through the recursive
 * toFilterData and toObject pair, which maps each metadata item kind to a primitive, a list or an
 * object.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter
{
    /// <summary>
    /// The members that pages put into filter contexts: "user" (username, email), "fields" (the
    /// metadata by id), "filePath" and "credentials" (password).
    /// </summary>
    public static class FilterContextBuilderExtensions
    {
        public const string UserMember = "user";
        public const string FieldsMember = "fields";
        public const string FilePathMember = "filePath";
        public const string CredentialsMember = "credentials";

        public static FilterContextBuilder AddUser(this FilterContextBuilder builder, IPrincipal user) =>
            builder.AddMember(new UserInfoMember(UserMember, user));

        /// <summary>
        /// Uses the principal of the calling thread; with none set, UserInfoMember gives an empty
        /// username and email.
        /// </summary>
        public static FilterContextBuilder AddCurrentUser(this FilterContextBuilder builder) =>
            builder.AddUser(Thread.CurrentPrincipal);

        /// <summary>
        /// Adds the metadata as the "fields" object, so {{fields["invoice"]}} gives the value of the
        /// item with id "invoice". Collections become lists and objects nested members. Null adds
        /// nothing.
        /// </summary>
        public static FilterContextBuilder AddMetadata(this FilterContextBuilder builder, IReadOnlyMetadataCollection metadata)
        {
            if (metadata == null)
            {
                return builder;
            }

            var fields = new FilterObjectData(FieldsMember);
            // Items that are null or have no Id are skipped, since an object member needs a name.
            foreach (var item in metadata.Where(i => i?.Id != null))
            {
                fields.Add(toFilterData(item.Id, item));
            }

            return builder.AddMember(fields);
        }

        public static FilterContextBuilder AddFilePath(this FilterContextBuilder builder, string path) =>
            builder.AddMember(new FilterPrimitive<string>(FilePathMember, path ?? string.Empty));

        /// <summary>
        /// Read in a placeholder as {{credentials["password"]}}; a null password becomes empty
        /// text.
        /// </summary>
        public static FilterContextBuilder AddIntegrationCredentials(this FilterContextBuilder builder, string password) =>
            builder.AddMember(new FilterObjectData(CredentialsMember, new IFilterData[]
            {
                new FilterPrimitive<string>("password", password ?? string.Empty)
            }));

        /// <summary>
        /// Names list elements by their zero-based position: a collection holding singles "x" and
        /// "y" becomes a list with members "0" = "x" and "1" = "y". Collections recurse, so nested
        /// collections and objects keep their shape. Grid rows become objects named by row index,
        /// whose members are the columns by Id. A null item matches no type pattern and, like any
        /// unknown kind, falls to the default and gives empty text.
        /// </summary>
        private static IFilterData toFilterData(string name, IMetaDataItem item)
        {
            switch (item)
            {
                case SingleMetadataItem single:
                    return new FilterPrimitive<string>(name, single.Value ?? string.Empty);
                case CollectionMetadataItem collection:
                    return new FilterCollectionData(name, collection.Select((v, i) => toFilterData(i.ToString(), v)));
                case ObjectMetadataItem obj:
                    return toObject(name, obj);
                case MultipleMetadataItem multiple:
                    return new FilterCollectionData(name, multiple.Values.Select((v, i) => (IFilterData) new FilterPrimitive<string>(i.ToString(), v.Value ?? string.Empty)));
                case GridMetadataItem grid:
                    return new FilterCollectionData(name, grid.Rows.Select((r, i) => (IFilterData) toObject(i.ToString(), r.Columns)));
                default:
                    return new FilterPrimitive<string>(name, string.Empty);
            }
        }

        private static FilterObjectData toObject(string name, System.Collections.Generic.IEnumerable<IMetaDataItem> items)
        {
            var data = new FilterObjectData(name);
            foreach (var item in items.Where(i => i?.Id != null))
            {
                data.Add(toFilterData(item.Id, item));
            }

            return data;
        }
    }
}
