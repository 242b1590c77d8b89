/*
 * Abstract base for page editor models over any IAppPage type, holding the id, name, description,
 * audit log path, permissions and editor state shared by every page editor.
 */
using System.ComponentModel.DataAnnotations;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Administration
{
    public abstract class PageEditorModelBase<T>
        where T: class, IAppPage
    {
        /// <summary>
        /// The pattern forbids any whitespace, so "my page" fails; an empty id matches the pattern
        /// but Required rejects it.
        /// </summary>
        [Required]
        [RegularExpression("^\\S*$", ErrorMessage = "No spaces allowed.")]
        public string Id { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string AuditLogFilePath { get; set; }

        public string CurrentId { get; set; }

        public PermissionModel Permissions { get; set; }

        public string DeletePageUrl { get; internal set; }

        public bool IsNew { get; internal set; }
    }
}
