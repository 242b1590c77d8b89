using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    /// <summary>
    /// Translator for raw values to field result values.
    /// </summary>
    /// <typeparam name="TField">The type of the field.</typeparam>
    /// <seealso cref="WelroMex.MVC.Forms.Fields.Translators.MvcFieldValueTranslator" />
    public abstract class MvcFieldValueTranslator<TField> : MvcFieldValueTranslator
        where TField : Field
    {
        #region Methods


        /// <summary>
        /// Method invoked to handle the actual translation of a field from its HTTP value to its task result object
        /// when all reflection and target type discovery has completed.
        ///
        /// This method is called with typed values.
        /// </summary>
        /// <param name="values">The values as received from the remote client.</param>
        /// <param name="field">The field for which a result is required.</param>
        /// <returns>
        /// The result produced for the field.
        /// </returns>
        protected abstract IFieldResult<TField> Translate(string[] values, TField field);

        /// <summary>
        /// Translates the specified values.
        /// </summary>
        /// <param name="values">The values received on the HTTP request.</param>
        /// <param name="field">The field from the form for which a value is required.</param>
        /// <returns>
        /// A field value object.
        /// </returns>
        /// <exception cref="System.ArgumentException"></exception>
        public override IFieldResult Translate(string[] values, Field field)
        {
            // Null or zero values skip the typed translator entirely, so the overrides never see
            // an empty array.
            if (values == null || !values.Any())
            {
                return new EmptyResult(field.FieldName);
            }

            // Throws when the field does not match the translator's type, which means the wrong
            // translator was located.
            return Translate(values, field as TField ?? throw new System.ArgumentException());
        }

        #endregion
    }


    /// <summary>
    /// Translator for raw values to field result values.
    /// </summary>
    public abstract class MvcFieldValueTranslator
    {
        #region Types

        /// <summary>
        /// Method signature of quantity required to delay location of the correct translator type
        /// in sub calls.
        /// </summary>
        /// <param name="field">The field type.</param>
        /// <returns></returns>
        public delegate MvcFieldValueTranslator Locate(Field field);

        #endregion

        #region Methods


        /// <summary>
        /// Method invoked to handle the actual translation of a field from its HTTP value to its task result object
        /// when all reflection and target type discovery has completed.
        ///
        /// This method is called with typed values.
        /// </summary>
        /// <param name="values">The values as received from the remote client.</param>
        /// <param name="field">The field for which a result is required.</param>
        /// <returns>
        /// The result produced for the field.
        /// </returns>
        public abstract IFieldResult Translate(string[] values, Field field);


        /// <summary>
        /// Delicious syntactic sugar :o)
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public IFieldResult Translate(string value, Field field) => Translate(new[] { value }, field);

        #endregion
    }
}
