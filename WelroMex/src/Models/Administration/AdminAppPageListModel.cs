/*
 * Carries the page rows, the modules and the import and group-management link strings that the
 * admin page list uses together.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration
{
    public class AdminAppPageListModel
    {
        public IEnumerable<AdminAppPageListItemModel> Pages { get; set; }
        public IEnumerable<ModuleModel> Modules { get; set; }
        public string PageImportLink { get; set; }
        public string ManageGroupsLink { get; set; }
    }
}
