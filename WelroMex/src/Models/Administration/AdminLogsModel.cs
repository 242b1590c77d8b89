/*
 * Wraps a list of LogModel entries for the admin logs page.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration
{
    public class AdminLogsModel
    {
        public List<LogModel> LogEntries { get; set; }
    }
}
