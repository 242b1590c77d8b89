/*
 * Holds the ungrouped menu items as a list and the named groups separately; both start unset.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Partial.Models
{
    public class NavMenuModel
    {
        public List<MenuItemModel> MenuItems { get; set; }
        public IEnumerable<GroupMenuItemModel> GroupedMenuItems { get; set; }   
    }
}
