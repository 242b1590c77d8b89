/*
 * Turns administration field definitions into serializable models that all extend VueFieldModel.
 * Each subclass constructor copies what it needs from its field type and fixes its own "type"
 * string. Some members are left for callers to fill after construction, such as a lookup's
 * ExistingValue or a payment field's Provider. VuePaymentProviderFactory builds that provider from
 * the page's payment settings. The remaining classes are data shapes for browse display settings,
 * existing find values and find-value column setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Util;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.Fields;
using Castle.Core.Internal;

namespace WelroMex.MVC.Forms.Fields.Vue
{
    [DataContract]
    internal class VueUserInfoFieldModel : VueFieldModel
    {
        [DataMember(Name = "type")]
        public override string Type { get; } = "userInfo";
        
        public VueUserInfoFieldModel(UserInfoField field) : base(field)
        {
            // Hidden is copied from the field, along with which piece of user information it
            // shows. Value is not set here.
            InfoType = field.InfoType;
            Hidden = field.Hidden;
        }

        [DataMember(Name = "infoType")]
        public string InfoType { get; private set; }
        
        [DataMember(Name = "value")]
        public string Value { get; set; }
        
        [DataMember(Name = "hidden")]
        public bool Hidden { get; private set; }
    }
    
    /// <summary>
    /// Key and value pair used as the lookup field's existing value.
    /// </summary>
    [DataContract]
    public class VueIntegrationLookupExistingFieldModel
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }
        
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    [DataContract]
    internal class VueIntegrationLookupFieldModel : VueFieldModel
    {
        public override string Type { get; } = "lookup";

        public VueIntegrationLookupFieldModel(ConnectorLookupField field) : base(field)
        {
            // The connector source becomes the integration id.
            IntegrationId = field.ConnectorSource;
            // ToArray runs the lazy placeholder iterator once, so the settings are scanned only at
            // construction.
            Placeholders = getPlaceholders(field.Settings).ToArray();
            // Required becomes a message string rather than a flag: "Field is required" when the
            // field is mandatory, otherwise null.
            Required = field.Required ? "Field is required" : null;
        }

        /// <summary>
        /// Yields placeholders lazily from every setting whose value is non-empty and contains
        /// filters. Settings with null or empty values are skipped before either check runs. A
        /// placeholder found in two settings is yielded twice, because nothing removes duplicates.
        /// </summary>
        private IEnumerable<string> getPlaceholders(SavedSetting[] fieldSettings)
        {
            foreach (var setting in fieldSettings.Where(s => !s.Value.IsNullOrEmpty()))
            {
                if (setting.Value.ContainsFilters())
                    foreach (var placeholder in setting.Value.GetPlaceholdersInString())
                    {
                        yield return placeholder;
                    }
            }
        }
        
        [DataMember(Name = "integrationId")]
        public string IntegrationId { get; set; }
        
        [DataMember(Name = "required")]
        public string Required { get; private set; }
            
        [DataMember(Name = "placeholders")]
        public string[] Placeholders { get; private set; }
        
        [DataMember(Name = "existingValue")]
        public VueIntegrationLookupExistingFieldModel ExistingValue { get; set; }
    }

    [DataContract]
    internal class VueImageFieldModel : VueFieldModel
    {
        [DataMember(Name = "type")]
        public override string Type { get; } = "image";

        public VueImageFieldModel(ImageField field) : base(field)
        {
            ImageId = field.ImageId;
        }

        [DataMember(Name = "infoType")]
        public string ImageId { get; private set; }
    }
    
    [DataContract]
    internal class VuePaymentFieldModel : VueFieldModel
    {
        public override string Type { get; } = "payment";

        public VuePaymentFieldModel(PaymentField field) : base(field)
        {
            // Required takes ValidationMandatory; Provider is left for the caller, for example
            // from VuePaymentProviderFactory.For.
            Required = field.ValidationMandatory;
        }

        [DataMember(Name = "required")]
        public bool Required { get; private set; }
        
        [DataMember(Name = "provider")]
        public PaymentProvider Provider { get; set; }
    }

    public class VuePaymentProviderFactory
    {
        private readonly IPaymentProviderService _providerService;
        private readonly IPaymentProviderInstanceRepository _providerInstanceRepository;

        public VuePaymentProviderFactory(IPaymentProviderService providerService, IPaymentProviderInstanceRepository providerInstanceRepository)
        {
            _providerService = providerService;
            _providerInstanceRepository = providerInstanceRepository;
        }

        /// <summary>
        /// Loads the provider instance by the page's InstanceId to get its ProviderId. It asks the
        /// provider service for field configuration using the same InstanceId plus the CapabilityId
        /// and Settings. The two results are combined into one PaymentProvider.
        /// </summary>
        public PaymentProvider For(IPayments pagePayments)
        {
            var providerInstance = _providerInstanceRepository.Get(pagePayments.InstanceId);
            var fieldConfiguration = _providerService.GetFieldConfiguration(pagePayments.InstanceId, pagePayments.CapabilityId, pagePayments.Settings);

            return new PaymentProvider { Id = providerInstance.ProviderId, Settings = fieldConfiguration };
        }
    }
    
    [DataContract]
    internal class VueBrowseConfiguration
    {
        public VueBrowseConfiguration(BrowseSettings configuration)
        {
            // If Display is null, the null-conditional leaves both lists null instead of throwing.
            DefaultShown = configuration.Display?.DefaultShown;
            RestrictShown = configuration.Display?.RestrictShown;
        }
        
        [DataMember(Name = "defaultShown")]
        public string[] DefaultShown { get; set; }

        [DataMember(Name = "restrictShown")]
        public string[] RestrictShown { get; set; }
    }
    
    [DataContract]
    internal class VueFindExistingValueModel
    {
        /// <summary>
        /// Display and Value can only be set from inside this assembly.
        /// </summary>
        [DataMember(Name = "display")]
        public string Display
        {
            get;
            internal set;
        }

        [DataMember(Name = "value")]
        public string Value
        {
            get;
            internal set;
        }
    }
    
    [DataContract]
    public abstract class VueFieldModel
    {
        [DataMember(Name = "type")]
        public abstract string Type { get; }
        
        /// <summary>
        /// Every subclass passes its field here, so the field's FieldName becomes the id and its
        /// DisplayName becomes the name.
        /// </summary>
        protected VueFieldModel(Field field)
        {
            Id = field.FieldName;
            Name = field.DisplayName;
        }
        
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
    
    [DataContract]
    internal class VueFindValueConfiguration
    {
        [DataMember(Name = "recordFormat")]
        public string RecordFormat { get; set; }
        
        [DataMember(Name = "recordColumns")]
        public string[] RecordColumns { get; set; }
        
        [DataMember(Name = "valueColumn")]
        public string ValueColumn { get; set; }
        
        [DataMember(Name = "displayColumns")]
        public string[] DisplayColumns { get; set; }
    }
}
