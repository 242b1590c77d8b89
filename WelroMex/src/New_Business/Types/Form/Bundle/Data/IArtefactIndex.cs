/*
 * A read-only collection of artefact infos that can still gain and lose entries through its own
 * Add and Remove methods.
 */
using WelroMex.New_Business.Types.Form.Bundle.Containers.Zip;
using System.Collections.Generic;


namespace WelroMex.New_Business.Types.Form.Bundle.Data
{
    public interface IArtefactIndex : IReadOnlyCollection<IArtefactInfo>
    {
        void Add(IArtefactInfo item);

        bool Remove(IArtefactInfo item);
    }
}
