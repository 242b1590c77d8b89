/*
 * Converts integration find field settings in both directions between the API model and the
 * PriraTor integration field, as AutoMapper type converters. Each direction builds a fresh object
 * tree in one initializer. The tree holds browse settings, search settings with their display and
 * default constraints, and a value configuration with simple and record parts. Nested setting
 * arrays and the record format are handed to context.Mapper, so mappings for those types must be
 * registered with the same mapper. Lists of property names are joined with ';' on the way to the
 * model and split on ';' on the way back.
 */
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.API.Administration.Integrations.Models;
using Microsoft.EntityFrameworkCore.Internal;
using DefaultConstraint = WelroMex.API.Administration.Shared.Fields.Models.DefaultConstraint;
using IntegrationFindField = WelroMex.API.Administration.Shared.Fields.Models.IntegrationFindField;
using IntegrationFindValueConfiguration = WelroMex.API.Administration.Shared.Fields.Models.IntegrationFindValueConfiguration;
using IntegrationFindSimpleValueConfiguration = WelroMex.API.Administration.Shared.Fields.Models.IntegrationFindSimpleValueConfiguration;
using IntegrationFindRecordValueConfiguration = WelroMex.API.Administration.Shared.Fields.Models.IntegrationFindRecordValueConfiguration;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal and can be named only within
    /// its own assembly.
    /// </summary>
    class IntegrationFindFieldConverter :
        ITypeConverter<PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField, IntegrationFindField>,
        ITypeConverter<IntegrationFindField, PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField>
    {
        /// <summary>
        /// Builds the API model from the PriraTor field. The destination parameter is ignored: a
        /// new model is always returned, so values on an existing destination are not kept.
        /// source.Browse and source.Search must be non-null, because ActionId and Enabled are read
        /// from them without a null check; the ?. on Settings only decides whether the mapper is
        /// called. When a Display object is missing, DefaultShown and RestrictShown become null,
        /// and EmptySearch and TriggerOnOpen become false.
        /// </summary>
        public IntegrationFindField Convert(PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField source, IntegrationFindField destination, ResolutionContext context)
        {
            // Defaults fill in where the PriraTor side is empty. DefaultView becomes "browse",
            // Value.Type becomes "simple", a null constraint list becomes an empty array, and a
            // missing Simple or Record part becomes that type's static Default. Display and
            // Properties arrays are turned into one string by an extension Join (arrays have no
            // instance Join), e.g. Display ["Name", "Code"] gives "Name;Code". When Record is
            // present, its UseAll defaults to true and its Format is mapped by context.Mapper to
            // the model's RecordValueFormat.
            var model = new IntegrationFindField()
                        {
                            Id       = source.FieldName,
                            Name     = source.DisplayName,
                            Disabled = source.Disabled,
                            Browse = new IntegrationBrowseConfiguration()
                                     {
                                         ActionId         = source.Browse.ActionId,
                                         Enabled          = source.Browse.Enabled,
                                         Settings         = source.Browse?.Settings == null ? null : context.Mapper.Map<SettingValue[]>(source.Browse.Settings),
                                         DefaultContainer = source.Browse.DefaultContainer,
                                         Display = new Models.BrowseDisplay()
                                                   {
                                                       DefaultShown   = source.Browse.Display?.DefaultShown,
                                                       RestrictShown  = source.Browse.Display?.RestrictShown
                                                   }
                                     },
                            IntegrationId   = source.IntegrationId,
                            Mandatory       = source.ValidationMandatory,
                            DefaultView     = source.DefaultView ?? "browse",
                            Search = new IntegrationSearchConfiguration()
                                     {
                                         Enabled = source.Search.Enabled,
                                         ActionId = source.Search.ActionId,
                                         Settings = source.Search?.Settings == null ? null : context.Mapper.Map<SettingValue[]>(source.Search.Settings),
                                         Display = new Models.SearchDisplay()
                                                   {
                                                       DefaultShown = source.Search.Display?.DefaultShown,
                                                       RestrictShown = source.Search.Display?.RestrictShown,
                                                       EmptySearch = source.Search.Display?.EmptySearch ?? false,
                                                       TriggerOnOpen = source.Search.Display?.TriggerOnOpen ?? false,
                                                       DefaultConstraints = new WelroMex.API.Administration.Shared.Fields.Models.DefaultConstraints()
                                                                            {
                                                                                Enabled = source.Search.Display?.DefaultConstraints?.Enabled ?? default,
                                                                                Type = source.Search.Display?.DefaultConstraints?.Type,
                                                                                Constraints = (source.Search?.Display?.DefaultConstraints?.Constraints ?? Enumerable.Empty<PriraTor.WebApps.Administration.Fields.Integration.DefaultConstraint>()).Select(c => new DefaultConstraint()
                                                                                                                                                  {
                                                                                                                                                      Property    = c.Property,
                                                                                                                                                      Operator    = c.Operator,
                                                                                                                                                      Placeholder = c.Placeholder
                                                                                                                                                  }).ToArray()
                                                                            }
                                                   }
                                     },
                            Value = new IntegrationFindValueConfiguration()
                                    {
                                        Type   = source.Value?.Type ?? "simple",
                                        Simple = source.Value?.Simple != null
                                                     ? new IntegrationFindSimpleValueConfiguration()
                                                       {
                                                           KeyProperty  = source.Value.Simple?.Key,
                                                           NameProperty = source.Value.Simple?.Display?.Join(";")
                                                       }
                                                     : IntegrationFindSimpleValueConfiguration.Default,
                                        Record = source.Value?.Record != null
                                                     ? new IntegrationFindRecordValueConfiguration()
                                                       {
                                                           DisplayProperty = source.Value.Record?.Display?.Join(";"),
                                                           Properties      = source.Value.Record?.Properties?.Join(";"),
                                                           UseAll          = source.Value.Record?.UseAll ?? true,
                                                           Format          = context.Mapper.Map<Models.RecordValueFormat>(source.Value.Record.Format)
                                                       }
                                                     : IntegrationFindRecordValueConfiguration.Default
                                    }
                        };
            // Every wrapper object in the tree is created here even when the matching source part
            // is null. For example, Browse.Display, Search.Display and
            // Search.Display.DefaultConstraints always exist on the returned model.
            // DefaultConstraints.Enabled falls back to its type's default when the source has no
            // constraints object.
            return model;
        }

        /// <summary>
        /// Builds the PriraTor field from the API model, again ignoring destination and always
        /// returning a new object. Unlike the other direction, this side reads
        /// source.Browse.Display, source.Search.Display and source.Value without null checks. All
        /// three must therefore be set, as must Browse and Search themselves. Settings arrays are
        /// passed to context.Mapper as they are, even when null, so the result for null depends on
        /// that mapper's configuration.
        /// </summary>
        public PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField Convert(IntegrationFindField source, PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField destination, ResolutionContext context)
        {
            // Splitting reverses the joins above: "Name;Code" gives ["Name", "Code"], and a null
            // string stays null. DefaultView and Value.Type are copied unchanged, with no "browse"
            // or "simple" default added here. Record and Simple are always created even when the
            // model lacks them. In that case their members are null, UseAll is false (not true as
            // in the other direction), and Format maps from Piped. Because of these defaults a
            // round trip need not give back the original values; for example, a null DefaultView
            // comes back as "browse".
            var model = new PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField()
                        {
                            FieldName = source.Id,
                            DisplayName = source.Name,
                            Disabled = source.Disabled,
                            Browse = new BrowseSettings()
                                     {
                                         ActionId = source.Browse.ActionId,
                                         Enabled = source.Browse.Enabled,
                                         Settings = context.Mapper.Map<SavedSetting[]>(source.Browse.Settings),
                                         Display = new BrowseDisplay()
                                                   {
                                                       RestrictShown = source.Browse.Display.RestrictShown,
                                                       DefaultShown = source.Browse.Display.DefaultShown,
                                                   },
                                         DefaultContainer = source.Browse.DefaultContainer
                                     },
                            Search = new SearchSettings()
                                     {
                                         ActionId = source.Search.ActionId,
                                         Enabled = source.Search.Enabled,
                                         Settings = context.Mapper.Map<SavedSetting[]>(source.Search.Settings),
                                         Display = new SearchDisplay()
                                                   {
                                                       RestrictShown = source.Search.Display.RestrictShown,
                                                       DefaultShown = source.Search.Display.DefaultShown,
                                                       EmptySearch = source.Search.Display.EmptySearch,
                                                       TriggerOnOpen = source.Search.Display.TriggerOnOpen,
                                                       DefaultConstraints = new DefaultConstraints()
                                                                            {
                                                                                Enabled = source.Search.Display?.DefaultConstraints?.Enabled ?? default,
                                                                                Type = source.Search.Display?.DefaultConstraints?.Type,
                                                                                Constraints = (source.Search?.Display?.DefaultConstraints?.Constraints ?? Enumerable.Empty<DefaultConstraint>()).Select(c => new PriraTor.WebApps.Administration.Fields.Integration.DefaultConstraint()
                                                                                                                                                              {
                                                                                                                                                                  Property    = c.Property,
                                                                                                                                                                  Operator    = c.Operator,
                                                                                                                                                                  Placeholder = c.Placeholder
                                                                                                                                                              }).ToArray()
                                                                            }
                                                   }
                                     },
                            ValidationMandatory = source.Mandatory,
                            DefaultView         = source.DefaultView,
                            IntegrationId       = source.IntegrationId,
                            Value = new PriraTor.WebApps.Administration.Fields.Integration.ValueConfiguration()
                                    {
                                        Type   = source.Value.Type,
                                        Record = new RecordValueConfiguration()
                                                 {
                                                     Properties  = source.Value.Record?.Properties?.Split(';'),
                                                     UseAll      = source.Value.Record?.UseAll ?? false,
                                                     Display     = source.Value.Record?.DisplayProperty?.Split(';'),
                                                     Format      = context.Mapper.Map<RecordValueFormat>(source.Value.Record?.Format ?? Models.RecordValueFormat.Piped)
                                                 },
                                        Simple = new SimpleValueConfiguration()
                                                 {
                                                     Display = source.Value.Simple?.NameProperty?.Split(';'),
                                                     Key     = source.Value.Simple?.KeyProperty
                                                 }
                                    }
                        };
            // Constraint lists are rebuilt element by element in both directions, so the returned
            // field holds new DefaultConstraint objects rather than the model's. A null list on
            // either side becomes an empty array, so search constraints are never null after
            // conversion.
            return model;

        }
    }
}
