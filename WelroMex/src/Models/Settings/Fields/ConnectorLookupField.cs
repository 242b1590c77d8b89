/*
 * Describes a form field whose values come from a connector lookup, and turns it into item
 * metadata for display and validation by copying its properties across.
 */
using WelroMex.Models.Shared;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelroMex.Models.Settings.Fields
{
    public class ConnectorLookupField : IntegrationField
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can create instances, and each new
        /// field starts as a drop-down.
        /// </summary>
        internal ConnectorLookupField()
        {
            Type = ConnectorLookupFieldType.DropDown;
        }
        public override string ConnectorSource { get; set; }
        public ConnectorLookupFieldType Type { get; set; }
        public override SavedSetting[] Settings { get; set; }

        public bool Required { get; set; } 

        public override ItemMetaDataField ToItemMetaDataField()
        {
            // The field type is always the connector drop-down, whatever Type holds. Required
            // becomes the mandatory-validation flag, and ConnectorSource becomes the integration
            // instance id.
            return new ItemMetaDataField()
            {
                DisplayName = DisplayName,
                FieldName = FieldName,
                CanEdit = true,
                FieldType = Helpers.FieldTypes.ConnectorLookupDropDown,
                DisplayOrder = DisplayOrder,
                ShowInSummary = ShowInSummary,
                ValidationMandatory = Required,
                IntegrationInstanceId = ConnectorSource,
              
            };
        }
    }
}
