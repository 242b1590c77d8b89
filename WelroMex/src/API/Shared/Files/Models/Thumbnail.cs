/*
 * Base for thumbnail models; each subclass supplies its Type string.
 */
namespace WelroMex.API.Shared.Files.Models
{
    public abstract class Thumbnail
    {
        public abstract string Type { get; }
    }

    
}
