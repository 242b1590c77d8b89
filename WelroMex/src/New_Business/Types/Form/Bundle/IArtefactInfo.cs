using System;


namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Metadata contract for artefacts
    /// </summary>
    public interface IArtefactInfo
    {
        /// <summary>
        /// Name of the artefacts
        /// </summary>
        string Name { get; }

        /// <summary>
        /// A description of the artefact
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Generation timestamo
        /// </summary>
        DateTime Generated { get; }

        /// <summary>
        /// Type of content
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Tool used to generate the artefact
        /// </summary>
        string Tool { get; }
    }
}
