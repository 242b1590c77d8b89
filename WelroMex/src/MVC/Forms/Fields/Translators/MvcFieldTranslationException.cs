using System;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    /// <summary>
    /// Exception thrown when an error occurs when translating form and request values into
    /// result types required for task creation.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class MvcFieldTranslationException : Exception
    {
        #region Constants

        /// <summary>
        /// Default message used by the constructors that take no message.
        /// </summary>
        private const string InternalMessage = "Failed to convert field.";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <value>
        /// The field.
        /// </value>
        public Field Field { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MvcFieldTranslationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="field">The field that was attempted translation.</param>
        /// <param name="value">The value received on the inbound request.</param>
        public MvcFieldTranslationException(string message, Exception innerException, Field field, string value)
            : base(message, innerException)
        {
            Field = field;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MvcFieldTranslationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="field">The field that was attempted translation.</param>
        /// <param name="value">The value received on the inbound request.</param>
        public MvcFieldTranslationException(string message, Field field, string value)
            : this(message, null, field, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MvcFieldTranslationException"/> class.
        /// </summary>
        /// <param name="field">The field that was attempted translation.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="value">The field.</param>
        public MvcFieldTranslationException(Field field, Exception innerException, string value)
            : this(InternalMessage, innerException, field, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MvcFieldTranslationException"/> class.
        /// </summary>
        /// <param name="field">The field that was attempted translation.</param>
        /// <param name="value">The value received on the inbound request.</param>
        public MvcFieldTranslationException(Field field, string value)
            : this(InternalMessage, field, value)
        {
        }

        #endregion
    }
}
