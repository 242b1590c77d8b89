namespace WelroMex.WebAPI.Models
{
    /// <summary>
    /// The answer when a named resource (a page, a field, ...) does not exist: which kind, under
    /// which id, and anything more the caller knows about it.
    /// </summary>
    public class ResourceNotFoundResponseModel : ErrorModel
    {
        public ResourceNotFoundResponseModel(string resource, string message, string resourceId, object detail = null)
        {
            Resource = resource;
            Message = message;
            ResourceId = resourceId;
            Detail = detail;
        }

        public override string Type => "ResourceNotFound";

        public string Resource { get; }

        public string ResourceId { get; }

        public object Detail { get; }
    }

    /// <summary>
    /// The resource kinds named in not-found answers.
    /// </summary>
    public static class ResourceNames
    {
        public const string Page = "Page";
        public const string Field = "Field";
    }
}
