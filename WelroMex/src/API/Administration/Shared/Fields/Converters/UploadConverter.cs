/*
 * Converts upload fields between the API model and the web-app UploadField. It copies the allowed
 * file types, file count limits, maximum size, multiple-file flag and help text under their
 * differing names.
 */
using System;
using AutoMapper;
using PriraTor.WebApps.Common;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class UploadConverter : ITypeConverter<UploadField, PriraTor.WebApps.Administration.Fields.UploadField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.UploadField, UploadField>

    {
        public UploadField Convert(PriraTor.WebApps.Administration.Fields.UploadField field, UploadField model, ResolutionContext context)
        {
            model = model ?? new UploadField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            // Limits and types pass through unchanged; this converter does not compare or adjust
            // them.
            model.AllowedTypes = field.AllowedFileTypes;
            model.MaximumFiles = field.MaxFiles;
            model.MinimumFiles = field.MinFiles;
            model.MaximumSize = field.MaxFileSize;
            model.Multiple = field.Multiple;
            model.HelpText = field.HelpText;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.UploadField Convert(UploadField model, PriraTor.WebApps.Administration.Fields.UploadField field, ResolutionContext context)
        {
            // An existing destination is filled in place, keeping any properties not assigned
            // below.
            field = field ?? new PriraTor.WebApps.Administration.Fields.UploadField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.AllowedFileTypes = model.AllowedTypes;
            // Each model name pairs with one field name: MaximumSize with MaxFileSize,
            // MaximumFiles with MaxFiles, MinimumFiles with MinFiles, and AllowedTypes with
            // AllowedFileTypes.
            field.MaxFileSize = model.MaximumSize;
            field.MaxFiles = model.MaximumFiles;
            field.MinFiles = model.MinimumFiles;
            field.Multiple = model.Multiple;
            field.HelpText = model.HelpText;

            return field;
        }
    }
}
