/*
 * Records a claim's user, time and exclusivity. CanClaim defaults to true unless it is set
 * explicitly.
 */
using System;
using PriraTor.WebApps.Indexing.ReadModel;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class Claim
    {
        public string User { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool CanClaim { get; set; } = true;
        public bool Exclusive { get; set; }
    }
}
