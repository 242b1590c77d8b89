/*
 * AutoMapper profile that maps shared thumbnail objects onto the API thumbnail models.
 */
using AutoMapper;
using WelroMex.Shared.Thumbnail;

namespace WelroMex.API.Pages.Indexing.Models
{
    class ThumbnailProfile : Profile
    {
        public ThumbnailProfile()
        {
            // Mapping a MimeThumbnail to the base Thumbnail is redirected by As to the derived map
            // below, which builds the result through the constructor that takes the source
            // thumbnail.
            CreateMap<WelroMex.Shared.Thumbnail.MimeThumbnail, WelroMex.API.Shared.Files.Models.Thumbnail>().As<WelroMex.API.Shared.Files.Models.MimeThumbnail>();
            CreateMap<WelroMex.Shared.Thumbnail.MimeThumbnail, WelroMex.API.Shared.Files.Models.MimeThumbnail>().ConstructUsing(thumbnail => new WelroMex.API.Shared.Files.Models.MimeThumbnail(thumbnail));
            // Any other IThumbnail maps to the base Thumbnail by member names.
            CreateMap<IThumbnail, WelroMex.API.Shared.Files.Models.Thumbnail>();
        }
    }
}
