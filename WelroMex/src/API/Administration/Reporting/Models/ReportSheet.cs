/*
 * Holds a set of page report items together with a count and the from and to bounds of the report.
 */
using System;

namespace WelroMex.API.Administration.Reporting.Models
{
    public class ReportSheet
    {
        public int Count { get; set; }
        public DateTimeOffset FromDate { get; set; }
        public DateTimeOffset ToDate { get; set; }
        public PageReportItem[] Items { get; set; }
    }
}
