/*
 * Lazily turns a posted form collection into one translated result per configured field, picking a
 * translator for each field by its runtime type. Enumeration walks the field list and opens page
 * separators, so the fields they hold are translated in their place. For each field it reads the
 * posted values, or a serialised companion key for grids, and hands them to the chosen translator.
 * Nothing runs until the proxy is enumerated, and each enumeration repeats the lookup and
 * translation from scratch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO.Abstractions;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.MVC.Shared.Fields;
using WelroMex.Shared.Fields;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class MvcFormFieldCollectionProxy : IEnumerable<IFieldResult>
    {
        private readonly NameValueCollection _formCollection;
        private readonly IEnumerable<Field> _fields;
        private readonly ILogger _logger;
        /// <summary>
        /// Chooses the translator for a field. The grid translator is given this same delegate, so
        /// nested fields resolve the same way.
        /// </summary>
        private readonly MvcFieldValueTranslator.Locate _locator;
        private IFileSystem _filesystem;

        public MvcFormFieldCollectionProxy(NameValueCollection formCollection, IEnumerable<Field> fields, IFileSystem filesystem,
            MvcFieldValueTranslator.Locate locator = null)
        {
            _formCollection = formCollection;
            _fields = fields;
            _filesystem = filesystem;
            _logger = Log.ForContext<MvcFormFieldCollectionProxy>();
            // Without an injected locator, the type switch below is used.
            _locator = locator ?? new MvcFieldValueTranslator.Locate(Locator);
        }

        private MvcFieldValueTranslator Locator(Field field)
        {
            // Type patterns are tested top to bottom and the first match wins, so a subtype must
            // appear before any base type it shares a case with. Types without a case are logged
            // and get a no-op translator instead of failing.
            switch (field)
            {
                case DateField _:
                    return new DateFieldTranslator(_logger);
                case CustomField _:
                    return new CustomFieldTranslator(_logger);
                case ExistingField _:
                    return new ExistingFieldTranslator();
                case GridField _:
                    return new GridFieldTranslator(_logger, _locator);
                case PageSeperator _:
                    return new SeperatorTranslator();
                case UploadField _:
                    return new UploadFieldTranslator(_logger);
                case SignatureField _:
                    return new SignatureFieldTranslator(_logger, _filesystem);
                case LookupField _:
                    return new LookupFieldTranslator(_logger);
                case ImageField _:
                    return new ImageFieldTranslator();
                case UserInfoField _:
                    return new UserInfoFieldTranslator(_logger);
                case global::PriraTor.WebApps.Administration.Fields.Integration.IntegrationFindField _:
                    return new FindFieldTranslator(_logger);
                case global::PriraTor.WebApps.Administration.Fields.Integration.ConnectorLookupField _:
                    return new ConnectorLookupFieldTranslator(_logger);
                case PaymentField _:
                    return new PaymentFieldTranslator();
                case HtmlField _:
                    return new NoOpFieldTranslator();
                case UnknownField _:
                    return new UnknownFieldTranslator();
                default:
                    _logger.Warning("No Field Translator for fieldtype: {fielType}", field.GetType().Name);
                    return new NoOpFieldTranslator();
            }
        }

        private IEnumerable<IFieldResult> getEnumeration()
        {
            _logger.Debug("Starting enumeration");
            foreach (var field in _fields)
            {
                if (field is PageSeperator seperator)
                {
                    // Only one level is opened. A separator nested inside a separator goes through
                    // the locator as an ordinary field.
                    foreach (var seperatorField in seperator.Fields)
                    {
                        yield return getFieldValue(seperatorField);
                    }

                    continue;
                }

                yield return getFieldValue(field);
            }
            // Reached only when the caller enumerates to the end.
            _logger.Debug("Iteration complete. Enumerable returning");
        }

        private IFieldResult getFieldValue(Field field)
        {
            string key = field.FieldName;
            _logger.Verbose("Iteration for field: {fieldName}",
                key);
            // A new translator instance is created for each field on each enumeration.
            MvcFieldValueTranslator translator = _locator(field);
            _logger.Verbose("Found and instantiated locator {valueTranslator} for {type}", translator, field.GetType());

            // A key absent from the form yields an empty array, so translators never receive null
            // from this lookup.
            var value = _formCollection.GetValues(key) ?? new string[0];

            if(field is GridField)
            {
                // Grids read the field name plus "-serialised", so a grid named Items reads
                // Items-serialised and ignores anything posted under Items itself.
                value = _formCollection.GetValues(field.FieldName + "-serialised") ?? new string[0];
            }

            _logger.Verbose("Created value {raw} for {fieldName}. Yielding result", value, key);

            return translator.Translate(value, field);
        }

        public IEnumerator<IFieldResult> GetEnumerator()
        {
            return getEnumeration().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This intermediary is mainly used for autofac, that way we dont need to manually add a new factory when we add/remove dependencies from the service
        /// </summary>
        public delegate MvcFormFieldCollectionProxy Factory(NameValueCollection formCollection, IEnumerable<Field> fields);

    }
}
