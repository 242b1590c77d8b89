/*
 * Request that yields a GenerateModel for a page. The constructor rejects a null PageId, the token
 * and template id default to null, and EditingTemplate and ExistingId stay settable after
 * construction.
 */
using WelroMex.Models.Settings.AppPages;
using WelroMex.MVC.Models.Shared.Page;
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class GenerateCommand : IRequest<GenerateModel>
    {
        public string ExistingToken { get; }
        public string TemplateId { get; }

        public GenerateCommand(string pageId, string existingToken = null, string templateId = null)
        {
            ExistingToken = existingToken;
            TemplateId = templateId;
            PageId = pageId ?? throw new System.ArgumentNullException(nameof(pageId));
        }

        public string PageId { get; }

        public bool EditingTemplate { get; set; }

        public string ExistingId { get; set; }
    }
}
