/*
 * Request for the caller's saved forms on one page.
 */
using WelroMex.Models.DFA;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class GetSavedFormsQuery : IRequest<SavedFormModel[]> {
    public string PageId { get; }

    public GetSavedFormsQuery(string pageId) {
      PageId = pageId;
    }
  }
}
