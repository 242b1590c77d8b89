namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// Where a received message stands. Stored as its number, so members are only added at the end.
    /// </summary>
    public enum MailItemStatus
    {
        /// <summary>Received and waiting for the rules.</summary>
        Pending,
        /// <summary>No rule matched; a retry runs the rules again.</summary>
        Hold,
        /// <summary>An action failed; a retry runs the rules again.</summary>
        Faulted,
        /// <summary>The matching rules ran.</summary>
        Processed,
        /// <summary>A delete action removed the message content.</summary>
        Removed
    }
}
