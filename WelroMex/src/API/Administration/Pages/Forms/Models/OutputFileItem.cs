/*
 * Base class for output file items; OutputFileItemConverter chooses the subclass by the abstract
 * TypeId.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public abstract class OutputFileItem
    {
        public abstract string TypeId { get; }
    }
}
