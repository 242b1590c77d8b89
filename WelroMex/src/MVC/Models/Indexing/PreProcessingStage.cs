/*
 * A named preprocessing stage with its status and jobs. Id, name and status can be set only inside
 * this assembly.
 */
using System;
using System.Collections.Generic;
using PriraTor.WebApps.Indexing.ReadModel.PreProcessing;

namespace WelroMex.MVC.Models.Indexing
{
    public class PreProcessingStage
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public StageStatus Status { get; internal set; }
        public IEnumerable<PreProcessingJob> Jobs { get; set; }
    }
}
