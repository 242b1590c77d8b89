using PriraTor.WebApps.Administration.Payments;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms
{
    public partial class DFAPage
    {
        public PaymentsSettings Payments { get; set; } = new PaymentsSettings();
    }

    /// <summary>
    /// The payment a form takes on submission, as stored with the page.
    /// </summary>
    public class PaymentsSettings
    {
        public string InstanceId { get; set; }
        public string CapabilityId { get; set; }
        public ProviderSetting[] Settings { get; set; } = new ProviderSetting[0];
        public PaymentCharge Charge { get; set; } = new PaymentCharge();
    }

    public class PaymentCharge
    {
        public string Amount { get; set; }
        public string Currency { get; set; }
        public bool Credit { get; set; }
    }

    public partial class EmailOutputConfiguration
    {
        public string Subject { get; set; }
        public string FromAddress { get; set; }

        /// <summary>
        /// Base64 encoded HTML body, with placeholders for the form's values.
        /// </summary>
        public string HtmlContent { get; set; }
    }

    /// <summary>
    /// Sends a new form of a forms page (in a campaign, when set) to an address, which may be a
    /// placeholder for one of the submitted form's values.
    /// </summary>
    public class DispatchOutputConfiguration : OutputConfiguration
    {
        public const string Name = "PriraTor.OutputConfiguration.Dispatch";
        public override string TypeId => Name;
        public string ToAddress { get; set; }
        public string CampaignId { get; set; }
        public string FormId { get; set; }
        public string PageId { get; set; }
    }

    public partial class ArtefactOutputItem
    {
        /// <summary>
        /// The attachments of the form are written too.
        /// </summary>
        public bool Attachments { get; set; }

        /// <summary>
        /// The name of the written artefact, which may hold placeholders for the form's values.
        /// </summary>
        public string AttachmentName { get; set; }

        /// <summary>
        /// The metadata is written beside each artefact.
        /// </summary>
        public BoolAsString AttachmentMetadata { get; set; } = new BoolAsString();
    }

    /// <summary>
    /// A switch of an output item as stored.
    /// </summary>
    public class BoolAsString
    {
        public bool Value { get; set; }
    }
}
