/*
 * Abstract base for artefact generator models, each supplying its own type id.
 */
namespace WelroMex.Models.Administration
{
    public abstract class VueArtefactGeneratorModel
    {
        public abstract string TypeId { get; }
    }
}
