/*
 * Supplies the submission side of forms pages: review, payment, generators and outputs are read
 * from the stored DFA page, and a missing stored part reads as empty. A linked page passes these
 * straight through from its base page, so a link never changes them. FormPayments pairs the stored
 * payment settings with the form's fields to decide whether payment applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Forms.Generators;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    public partial class LegacyFormsPage
    {
        /// <summary>
        /// A new FormPayments is built on each access. With no stored payment settings the empty
        /// PaymentsSettings gives no instance id, so Enabled is false.
        /// </summary>
        public IPayments Payments => new FormPayments(Dfa.Payments ?? new PaymentsSettings(), Fields);

        public bool ReviewEnabled => Dfa.ReviewEnabled;

        public IEnumerable<IGenerator> Generators => Dfa.OutputSettings?.Artefacts ?? Enumerable.Empty<IGenerator>();

        public IEnumerable<IOutput> Outputs => Dfa.OutputSettings?.Outputs ?? Enumerable.Empty<IOutput>();
    }

    public partial class LinkedFormsPage
    {
        /// <summary>
        /// Output settings belong to the base page, so every link of a page shares them.
        /// </summary>
        public IPayments Payments => BasePage.Payments;

        public bool ReviewEnabled => BasePage.ReviewEnabled;

        public IEnumerable<IGenerator> Generators => BasePage.Generators;

        public IEnumerable<IOutput> Outputs => BasePage.Outputs;
    }

    /// <summary>
    /// One object serves as both the payment settings and its charge, which is why Charge returns
    /// this.
    /// </summary>
    public class FormPayments : IPayments, IPaymentCharge
    {
        private readonly PaymentsSettings _settings;
        private readonly IEnumerable<Field> _fields;

        public FormPayments(PaymentsSettings settings, IEnumerable<Field> fields)
        {
            _settings = settings;
            _fields = fields;
        }

        /// <summary>
        /// Both conditions are needed. A stored id of "abc" fails to parse, gives Guid.Empty and
        /// disables payment even when the form has a payment field.
        /// </summary>
        public bool Enabled => InstanceId != Guid.Empty && hasPaymentField(_fields);

        /// <summary>
        /// An unparsable or missing id reads as Guid.Empty and is never an error.
        /// </summary>
        public Guid InstanceId => Guid.TryParse(_settings.InstanceId, out var id) ? id : Guid.Empty;

        public string CapabilityId => _settings.CapabilityId;

        public ProviderSetting[] Settings => _settings.Settings ?? new ProviderSetting[0];

        public IPaymentCharge Charge => this;

        public string Amount => _settings.Charge?.Amount;

        public string Currency => _settings.Charge?.Currency;

        /// <summary>
        /// With no stored charge, the amount and currency are null and the charge is not a credit.
        /// </summary>
        public bool Credit => _settings.Charge?.Credit ?? false;

        /// <summary>
        /// Searches nested PageSeperator sections recursively. Fields [text, section{[payment]}]
        /// return true because the payment field inside the section counts.
        /// </summary>
        private static bool hasPaymentField(IEnumerable<Field> fields) =>
            fields.Any(f => f is PaymentField || f is PageSeperator section && hasPaymentField(section.Fields));
    }
}
