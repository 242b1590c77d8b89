/*
 * Base for action frontend descriptors, where each subclass returns one fixed Type tag.
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public abstract class ActionFrontend
    {
        public abstract string Type { get; }
    }
}
