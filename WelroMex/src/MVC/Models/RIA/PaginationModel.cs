/*
 * Current page, number of shown items and page links. Pages is typed IOrderedEnumerable, so its
 * value must come from an ordering call such as OrderBy.
 */
using System.Linq;

namespace WelroMex.MVC.Models.RIA
{
    public class PaginationModel
    {
        public int CurrentPage { get; set; }
        public int ShownItems { get; set; }
        public IOrderedEnumerable<PaginationPageModel> Pages { get; set; }
    }

    public class PaginationPageModel
    {
        public int Index { get; set; }
        public string Path { get; set; }
    }
}
