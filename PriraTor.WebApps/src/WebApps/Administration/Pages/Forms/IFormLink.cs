using System;

namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// A link through which a forms page is shared.
    /// </summary>
    public interface IFormLink
    {
        Guid Id { get; }

        string Name { get; }

        string Alias { get; }

        bool Enabled { get; }

        /// <summary>
        /// Open without signing in.
        /// </summary>
        bool IsPublic { get; }

        /// <summary>
        /// The page the form must be opened from, when set.
        /// </summary>
        string Referrer { get; }

        bool RequireToken { get; }

        /// <summary>
        /// Base64 encoded style sheet used through this link.
        /// </summary>
        string CustomCss { get; }
    }
}
