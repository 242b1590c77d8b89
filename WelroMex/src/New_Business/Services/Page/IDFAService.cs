/*
 * Exposes the submissions, sessions and form templates of one DFA page as IQueryable sources, so
 * filtering and paging can be composed before the query runs.
 */
using System.Linq;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Form;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Core.Interfaces.Types.Pages.DFA;
using WelroMex.New_Business.Types.Form.Template;

namespace WelroMex.New_Business.Services.Page
{
    public interface IDFAService
    {
        IQueryable<IDFASubmission> GetSubmissions(IDFAPage page);

        IQueryable<DFASession> GetSessions(IDFAPage page);

        IQueryable<FormTemplate> GetTemplates(IDFAPage dfaPage);

    }
}
