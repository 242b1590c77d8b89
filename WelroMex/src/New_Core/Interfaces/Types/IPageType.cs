/*
 * Describes a page type by id and names. The internal repository returns the available page types.
 */
using System.Collections.Generic;

namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IPageType
    {
        string Id { get; }
        string ShortName { get; }
        string FullName { get; }
    }

    internal interface IPageTypeRepository
    {
        IEnumerable<IPageType> GetPageTypes();
    }
}
