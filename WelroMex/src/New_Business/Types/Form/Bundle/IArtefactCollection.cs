using System.Collections.Generic;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Generic contract for collections of <see cref="IArtefact"/>s
    /// </summary>
    public interface IArtefactCollection : IReadOnlyCollection<IArtefact>
    {
        /// <summary>
        /// Create a new artefact that must subsequently be added
        /// </summary>
        /// <param name="info">Information on the artefact to create</param>
        /// <returns>A created <see cref="IArtefact"/></returns>
        IArtefact Create(IArtefactInfo info);

        /// <summary>
        /// Remove an <see cref="IArtefact"/> from the collection
        /// </summary>
        /// <param name="artefact">The artefact to remove</param>
        /// <returns>Returns <c>true</c> if the operation succeeded, otherwise <c>false</c></returns>
        bool Remove(IArtefact artefact);

    }
}
