/*
 * Reports whether the page with the given id is a linked forms page with a public link.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers {
    public class IsPublicFormHandler : IRequestHandler<IsPublicForm, bool> {
        private readonly IPageLocator<IFormsPage> _pageLocator;

        public IsPublicFormHandler(IPageLocator<IFormsPage> pageLocator) => _pageLocator = pageLocator;

        public async Task<bool> Handle(IsPublicForm request, CancellationToken cancellationToken) {
            var page = _pageLocator.GetPage(request.FormId);

            // The property pattern also yields false when the page or its Link is null.
            return page is ILinkedFormsPage {Link: {IsPublic: true}};
        }
    }
}
