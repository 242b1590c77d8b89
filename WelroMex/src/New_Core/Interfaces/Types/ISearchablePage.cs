/*
 * A searchable page with an identifier, a display name and a list of searchable fields.
 */
using System.Collections.Generic;

namespace WelroMex.New_Core.Interfaces.Types
{
    public interface ISearchablePage
    {
        string Identifier { get; }
        string DisplayName { get; }
        List<ISearchableField> SearchableFields { get; }
    }
}
