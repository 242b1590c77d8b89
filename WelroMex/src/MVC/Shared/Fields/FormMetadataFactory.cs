/*
 * Builds a validatable metadata collection from posted form values and a list of configured
 * fields. The fields can first be replaced by a list taken from the form keys, and are
 * materialised once. They are then passed with the form to the injected field collection factory,
 * and the converter parses that collection into metadata results. UnknownField represents a posted
 * key that matches no configured field.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Metadata;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.MVC.Shared.Fields
{
    /// <summary>
    /// create validatable metadata from a form 
    /// </summary>
    internal class FormMetadataFactory : IFormMetadataFactory
    {
        private readonly MvcFormFieldCollectionProxy.Factory _fieldCollectionFactory;
        private readonly IFieldResultConverter _resultConverter;


        public FormMetadataFactory(MvcFormFieldCollectionProxy.Factory fieldCollectionFactory,
            IFieldResultConverter resultConverter)
        {
            _fieldCollectionFactory = fieldCollectionFactory;
            _resultConverter = resultConverter;
        }

        #region IFormMetadataFactory

        /// <summary>
        /// Create metadata along with associated validation rules
        /// </summary>
        /// <param name="form">Form collection to lookup</param>
        /// <param name="fields">field collection to </param>
        /// <param name="includeUnmatched">when true, include unmatched controls in results. </param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IMetadataCollection> From(
            NameValueCollection form, 
            IEnumerable<Field> fields, 
            CancellationToken cancellationToken,
            bool includeUnmatched = false)
        {
            // match form fields to configured fields. This allows us to eliminate
            var taken = includeUnmatched ? getFields(fields, form) : fields;

            // The list is built once so that the collection factory and the converter see the same
            // fields, and a lazy getFields sequence is not enumerated twice.
            var enumerated = taken.ToList();

            var fieldCollection = _fieldCollectionFactory(form, enumerated);

            return await _resultConverter.ParseFieldResults(fieldCollection, enumerated, cancellationToken);
        }

        /// <summary>
        /// Yields one field per distinct form key, in key order: the configured field with that
        /// name, or a new UnknownField when none matches. Configured fields whose names were not
        /// posted are left out, so the result follows the form. For example, keys a and x with
        /// fields a and b give field a and UnknownField x.
        /// </summary>
        private static IEnumerable<Field> getFields(IEnumerable<Field> fields, NameValueCollection form)
        {
            var enumerated = fields.ToList();

            foreach (var key in form.AllKeys.Distinct())
            {
                var field = enumerated.FirstOrDefault(f => f.FieldName == key);

                yield return field ?? new UnknownField(key);
            }
        }

        #endregion
    }

    internal class UnknownField : Field
    {
        private readonly string _id;

        public UnknownField(string id)
        {
            _id = id;
            DisplayName = id;
        }

        public override string FieldName
        {
            get => _id;
            // The name is fixed at construction; assigning it throws NotSupportedException.
            set => throw new System.NotSupportedException();
        }
    }
}
