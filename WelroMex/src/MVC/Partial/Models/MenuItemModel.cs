/*
 * Describes one navigation menu entry: its text, link, visibility flag, page kind, optional count
 * and identifier. Page defaults to None because None is the enum's first member.
 */
namespace WelroMex.MVC.Partial.Models
{
    public class MenuItemModel
    {
        public enum PageType
        {
            None,
            BCG, FUA, RIA, CBG, MTF, DFA, WSA, QLA
        }
        
        public string Name { get; set; }
        public string Description { get; set; }
        public bool MenuItemHidden { get; set; }
        public string Url { get; set; }
        public PageType Page { get; set; }
        public int? Count { get; set; }
        public string Id { get; set; }
        public bool Overview { get; set; }
    }
}
