/*
 * Implements IAttachmentService with an empty class body, adding no members.
 */
namespace WelroMex.New_Business.Services.Page
{
    internal class AttachmentService : IAttachmentService
    {
    }
}
