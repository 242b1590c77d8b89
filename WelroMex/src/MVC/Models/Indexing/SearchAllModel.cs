/*
 * Holds one search term as a plain string.
 */
namespace WelroMex.MVC.Models.Indexing
{
    public class SearchAllModel
    {
        public string Term { get; set; }
    }
}
