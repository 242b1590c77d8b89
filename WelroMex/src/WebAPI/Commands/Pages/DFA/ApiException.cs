/*
 * Defines the errors that handlers throw for page lookups. ApiException carries an IApiError
 * payload. The unauthorized and wrong-type errors derive from AppPageNotFound, so both expose the
 * page's Id as PageId along with their own detail.
 */
using WelroMex.WebAPI.Commands.Shared;

namespace WelroMex.WebAPI.Commands.Pages.DFA {
  public class ApiException : System.Exception {
    public ApiException(IApiError error) {
      Error = error;
    }

    public IApiError Error { get; }
  }

  public class AppPageUnauthorized : AppPageNotFound {
    public System.Security.Principal.IPrincipal User { get; }

    public AppPageUnauthorized(WelroMex.Models.Settings.AppPages.IAppPage page, System.Security.Principal.IPrincipal user) : base(page.Id) {
      User = user;
    }
  }

  public class AppPageNotCorrectType : AppPageNotFound {
    public string Expected { get; }

    public AppPageNotCorrectType(WelroMex.Models.Settings.AppPages.IAppPage page, string expected) : base(page.Id) {
      Expected = expected;
    }
  }

  public class AppPageNotFound : IApiError {
    public string PageId { get; }

    public AppPageNotFound(string pageId) {
      PageId = pageId;
    }
  }
}
