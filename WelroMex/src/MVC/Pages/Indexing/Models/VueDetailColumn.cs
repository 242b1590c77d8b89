/*
 * Base for detail columns, where each subclass returns a fixed Type string such as "metadata".
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public abstract class VueDetailColumn
    {
        public abstract string Type { get;  }
    }
}
