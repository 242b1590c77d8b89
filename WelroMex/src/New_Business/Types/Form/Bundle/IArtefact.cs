/*
 * An artefact with its info, read from and written to streams synchronously.
 */
using System.IO;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    public interface IArtefact
    {
        IArtefactInfo Info { get; }

        void ReadFrom(Stream stream);
        void WriteTo(Stream stream);
    }
}
