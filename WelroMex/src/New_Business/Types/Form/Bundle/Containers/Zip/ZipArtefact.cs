/*
 * Wraps one artefact's index entry together with the archive it lives in; its name and Info both
 * come from that entry.
 */
using WelroMex.New_Business.System.Proxies.Zip;

namespace WelroMex.New_Business.Types.Form.Bundle.Containers.Zip
{
    internal partial class ZipArtefact : IArtefact
    {
        private readonly IArtefactInfo _indexItem;
        private readonly IArchiveProxy _zip;

        public ZipArtefact(IArtefactInfo indexItem, IArchiveProxy zip)
        {
            _indexItem = indexItem;
            _zip = zip;
            Info = indexItem;
        }

        public string Name => _indexItem.Name;
        public IArtefactInfo Info { get; }
    }
}
