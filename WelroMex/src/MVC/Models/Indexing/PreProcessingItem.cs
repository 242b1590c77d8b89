/*
 * One item passing through preprocessing: its own id, the id of the processed item, status, name
 * and stages. Start and finish times are nullable so they can be left unset.
 */
using System;
using System.Collections.Generic;
using PriraTor.WebApps.Indexing.ReadModel.PreProcessing;

namespace WelroMex.MVC.Models.Indexing
{
    public class PreProcessingItem
    {
        public Guid Id { get; set; }
        public Guid ItemId { get; set; }
        public Status Status { get; set; }
        public string Name { get; set; }
        public IEnumerable<PreProcessingStage> Stages { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public DateTimeOffset? Started { get; set; }
    }
}
