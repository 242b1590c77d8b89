/*
 * Lists pages by name, description and URL. The setters are internal, so only this assembly can
 * fill these models, while other code can only read them.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Models.DFA
{
    public class ListModel
    {
        public IEnumerable<ListPageModel> Pages { get; internal set; }
    }

    public class ListPageModel
    {
        public string Name { get; internal set; }
        public string GenerateUrl { get; internal set; }
        public string Description { get; internal set; }
    }
}
