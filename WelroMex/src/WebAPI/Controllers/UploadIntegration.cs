/*
 * Summary of one upload integration instance, filled by the administration listing endpoint.
 */
namespace WelroMex.WebAPI.Controllers
{
    public class UploadIntegration
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Type { get; internal set; }
    }
}
