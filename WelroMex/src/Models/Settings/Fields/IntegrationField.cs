/*
 * Abstract base for connector-backed fields, adding a source, saved settings and field
 * restrictions; subclasses may override the source and settings.
 */
using System.Web;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Settings.Fields
{
    public abstract class IntegrationField : Field
    {
        public virtual string ConnectorSource { get; set; }

        public virtual SavedSetting[] Settings { get; set; }

        public string[] RestrictFields { get; set; }

        public string[] DefaultShown { get; set; }

        /// <summary>
        /// Required is an alias, so reading or writing it reads or writes ValidationMandatory.
        /// </summary>
        public bool Required
        {
            get { return this.ValidationMandatory; }
            set { this.ValidationMandatory = value; }
        }
    }
}
