/*
 * Registers an AutoMapper mapping in both directions between SettingValue and SavedSetting.
 * SettingValue.Id pairs with SavedSetting.Key and Value is copied unchanged, so a setting
 * converted there and back keeps its key.
 */
using AutoMapper;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    internal class ApiModelConverter : Profile
    {
        public ApiModelConverter() : base()
        {
            CreateMap<SettingValue, SavedSetting>()
                .ForMember(setting => setting.Key, expression => expression.MapFrom(value => value.Id))
                .ForMember(setting => setting.Value, expression => expression.MapFrom(value => value.Value))
                .ReverseMap()
                .ForMember(value => value.Id, expression => expression.MapFrom(setting => setting.Key))
                .ForMember(value => value.Value, expression => expression.MapFrom(setting => setting.Value));
        }
    }
}
