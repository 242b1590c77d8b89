using System;
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Forms.Generators;

namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// What becomes of a submitted form: whether a manager reviews it first, the payment it takes,
    /// the artefacts generated from it and the outputs it is delivered to.
    /// </summary>
    public partial interface IFormsPage
    {
        IPayments Payments { get; }

        /// <summary>
        /// Submitted forms wait for a manager to approve them before they are delivered.
        /// </summary>
        bool ReviewEnabled { get; }

        IEnumerable<IGenerator> Generators { get; }

        IEnumerable<IOutput> Outputs { get; }
    }

    /// <summary>
    /// The payment a form takes on submission, through a capability of a payment provider instance.
    /// </summary>
    public interface IPayments
    {
        /// <summary>
        /// A provider instance is set and the form has a payment field.
        /// </summary>
        bool Enabled { get; }

        Guid InstanceId { get; }

        string CapabilityId { get; }

        /// <summary>
        /// The page's settings of the capability; their values may hold placeholders for the form's
        /// values.
        /// </summary>
        ProviderSetting[] Settings { get; }

        IPaymentCharge Charge { get; }
    }

    public interface IPaymentCharge
    {
        /// <summary>
        /// The amount, or a placeholder for the form's value holding it.
        /// </summary>
        string Amount { get; }

        string Currency { get; }

        /// <summary>
        /// Pays the amount back rather than taking it.
        /// </summary>
        bool Credit { get; }
    }

    /// <summary>
    /// An output a submitted form is delivered to; each kind has its own configuration.
    /// </summary>
    public interface IOutput
    {
        string TypeId { get; }
    }
}
