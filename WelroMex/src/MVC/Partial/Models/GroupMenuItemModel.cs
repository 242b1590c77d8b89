/*
 * A named menu group with an optional count and a child list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Partial.Models
{
    public class GroupMenuItemModel
    {
        public string Name { get; set; }
        public int? Count { get; set; }
        public List<MenuItemModel> Children { get; set; } = new();
    }
}
