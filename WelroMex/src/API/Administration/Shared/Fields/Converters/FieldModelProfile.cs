/*
 * Registers AutoMapper maps in both directions between the platform field types and the API field
 * models. It first maps the base Field pair, then maps each concrete field pair on top of that
 * base. Each concrete pair is converted by its own type converter. A settings map is added at the
 * end. Any new field type needs its own map call here, or it has no concrete mapping.
 */
using System;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.API.Administration.Integrations.Models;
using IntegrationLookupField =
    PriraTor.WebApps.Administration.Fields.Integration.ConnectorLookupField;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    using Fields = PriraTor.WebApps.Administration.Fields;

    internal class FieldModelProfile : Profile
    {
        public FieldModelProfile()
        {
            // These two base maps must exist because every concrete pair below names them with
            // IncludeBase. That lets a value typed as the base Field be mapped through the pair
            // for its runtime type.
            CreateMap<Fields.Field, Models.Field>();

            CreateMap<Models.Field, Fields.Field>();

            mapFields();

            sharedMaps();
        }


        private void sharedMaps()
        {
            // Id on SettingValue becomes Key on SavedSetting, and ReverseMap adds the direction
            // from SavedSetting back to SettingValue.
            CreateMap<SettingValue, SavedSetting>()
                .ForMember(setting => setting.Key, expression => expression.MapFrom(value => value.Id))
                .ReverseMap();
        }

        private void mapFields()
        {
            map<Fields.CustomField, Models.CustomField, CustomFieldConverter>();
            map<Fields.ExistingField, Models.ExistingField, ExistingFieldConverter>();
            map<Fields.GridField, Models.GridField, GridFieldConverter>();
            map<Fields.UserInfoField, Models.UserField, UserFieldConverter>();
            map<IntegrationLookupField, Models.IntegrationLookupField, IntegrationLookupFieldConverter>();
            map<IntegrationFindField, Models.IntegrationFindField, IntegrationFindFieldConverter>();
            map<BrowseField, Models.IntegrationBrowseField, IntegrationBrowseFieldConverter>();
            map<ConnectorSearchField, Models.IntegrationSearchField, IntegrationSearchFieldConverter>();
            map<Fields.HtmlField, Models.HtmlField, HtmlFieldConverter>();
            map<Fields.ImageField, Models.ImageField, ImageFieldConverter>();
            map<Fields.PageSeperator, Models.Separator, SeparatorConverter>();
            map<Fields.LookupField, Models.LookupField, LookupConverter>();
            map<Fields.SignatureField, Models.SignatureField, SignatureConverter>();
            map<Fields.UploadField, Models.UploadField, UploadConverter>();
            map<Fields.DateField, Models.DateField, DateFieldConverter>();
            map<Fields.PaymentField, Models.PaymentField, PaymentConverter>();
        }

        /// <summary>
        /// The converter type must handle both directions and have a parameterless constructor. The
        /// same instance serves both maps and every conversion, so it must keep no per-call state.
        /// </summary>
        private void map<TField, TModel, TTypeConverter>()
            where TField : Fields.Field
            where TModel : Models.Field
            where TTypeConverter : ITypeConverter<TField, TModel>, ITypeConverter<TModel, TField>, new()
        {
            var converter = Activator.CreateInstance<TTypeConverter>();

            CreateMap<TField, TModel>()
                .IncludeBase<Fields.Field, Models.Field>()
                .ConvertUsing(converter);

            CreateMap<TModel, TField>()
                .IncludeBase<Models.Field, Fields.Field>()
                .ConvertUsing(converter);
        }
    }
}
