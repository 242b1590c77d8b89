/*
 * A preprocessing job's id and status; CanRetry starts as true unless it is set otherwise.
 */
using System;
using PriraTor.WebApps.Indexing.ReadModel;

namespace WelroMex.MVC.Models.Indexing
{
    public class PreProcessingJob
    {
        public Guid Id { get; set; }
        public JobStatus Status { get; set; }
        public bool CanRetry { get; set; } = true;
    }
}
