/*
 * Describes a file by string id, name and type.
 */
namespace WelroMex.MVC.Models.RIA
{
    public class FileModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
