/*
 * Base class for generated artefact models; each subclass returns a fixed TypeId string.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public abstract class Generated
    {
        public abstract string TypeId { get; }
    }
}
