/*
 * Data holder for one related node entry; Children is a nullable count, not a list.
 */
using System;

namespace WelroMex.API.Pages.Monitoring.Models
{
    public class ObserveeNodeChild
    {
        public string SubType { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public int? Children { get; set; }
    }
}
