/*
 * A named group of app pages that stores only each page's identifier, plus the settings for moving
 * items.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;

namespace WelroMex.Models.Settings
{
    public class AppPageGroup
    {
        public string GroupName { get; set; }
        public List<Page> Pages { get; set; }
        public bool EnableMoveItems { get; set; }
        public string MoveItemsName { get; set; }

        /// <summary>
        /// Copies an admin group into this settings form. For each admin page it keeps only the
        /// Identifier and drops everything else.
        /// </summary>
        public AppPageGroup(AdminAppPageGroup model)
        {
            Pages = new List<Page>();
            GroupName = model.GroupName;
            EnableMoveItems = model.EnableMoveItems;
            MoveItemsName = model.MoveItemsName;
            model.Pages.ForEach(p => Pages.Add(new Page { Identifier = p.Identifier }));
        }

        /// <summary>
        /// The parameterless form gives an empty page list, so Pages is never null after
        /// construction. This form also suits serializers.
        /// </summary>
        public AppPageGroup()
        {
            Pages = new List<Page>();
        }
        
        public class Page
        {
            public string Identifier { get; set; }
        }
    }
}
