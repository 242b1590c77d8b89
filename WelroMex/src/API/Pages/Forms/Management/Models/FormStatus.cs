/*
 * States a form can be in. Saved is value zero and therefore the default.
 */
namespace WelroMex.API.Pages.Forms.Management.Models
{
    public enum FormStatus
    {
        Saved,
        Submitting,
        Submitted,
        Held,
        Approving,
        Approved,
        Deleted
    }
}
