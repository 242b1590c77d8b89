/*
 * Combines fielded and routeable pages and adds read-only metadata settings.
 */
using WelroMex.New_Core.Interfaces.Types.Metadata;

namespace WelroMex.Models.Settings.AppPages
{
    public interface IRIAPage : IFieldedPage, IRouteablePage
    {
        IMetadataSettings MetadataSettings { get;  }
    }
}
