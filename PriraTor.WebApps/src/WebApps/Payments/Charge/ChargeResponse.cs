namespace PriraTor.WebApps.Payments.Charge
{
    /// <summary>
    /// The provider's answer to a charge. The data the provider sent back is in
    /// ChargeResponse.Metadata.cs.
    /// </summary>
    public partial class ChargeResponse
    {
        public bool Success { get; set; }

        /// <summary>
        /// The provider's reference for the charge, when it made one.
        /// </summary>
        public string Reference { get; set; }

        public string Message { get; set; }

        public int? ResponseCode { get; set; }

        public static ChargeResponse Declined(string message, int? responseCode = null) => new ChargeResponse
        {
            Success = false,
            Message = message,
            ResponseCode = responseCode
        };
    }
}
