/*
 * A forms quota pool as the API returns it. The forms handler fills Total and Used from the pool's
 * quota counts and always sets Active to true.
 */
using System;

namespace WelroMex.API.Administration.Quota.Models
{
    public class FormsPoolSummary
    {
        public Guid Id { get; set; }
        public DateTime Expiry { get; set; }
        public Int32 Total { get; set; }
        public Int32 Used { get; set; }
        public bool Active { get; set; }
    }
}
