/*
 * A search set is an array of subjects. Type is abstract, so each subclass supplies its own fixed
 * tag, such as "page" or "queue".
 */
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public abstract class SearchSubject
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public abstract string Type { get; }
    }

    public class SearchSet
    {
        public SearchSubject[] Subjects { get; set; }
    }
}
