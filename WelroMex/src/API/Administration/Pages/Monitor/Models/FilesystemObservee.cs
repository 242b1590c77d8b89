/*
 * Derived observee tagged "filesystem" that carries a ShowDeleted setting.
 */
namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class FilesystemObservee : Observee
    {
        public override string Type => "filesystem";
        public string ShowDeleted { get; set; }
    }
}
