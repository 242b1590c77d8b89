/*
 * Derived observee tagged "directory" that carries a filesystem path.
 */
namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class DirectoryObservee : Observee
    {
        public override string Type => "directory";
        public string Path { get; set; }
    }
}
