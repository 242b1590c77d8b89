/*
 * Base for every observee, whose concrete subclass supplies a fixed Type tag.
 */
namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public abstract class Observee
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public abstract string Type { get; }
    }
}
