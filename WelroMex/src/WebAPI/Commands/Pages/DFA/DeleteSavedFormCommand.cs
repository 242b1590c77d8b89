/*
 * Command naming a page and a saved form on it to delete.
 */
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class DeleteSavedFormCommand : IRequest {
    public string PageId { get; }
    public string SavedId { get; }

    public DeleteSavedFormCommand(string pageId, string savedId) {
      PageId = pageId;
      SavedId = savedId;
    }
  }
}
