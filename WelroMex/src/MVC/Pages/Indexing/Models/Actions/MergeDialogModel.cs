/*
 * Frontend descriptor tagged "merge" that exposes the master item id copied from a MergeDialog.
 * The property is get-only, so it stays fixed after construction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Web;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using Newtonsoft.Json;
using IQueueType = PriraTor.WebApps.Administration.Pages.Indexing.IQueueType;
using MimeTypeMap = MimeTypeMap.List.MimeTypeMap;

namespace WelroMex.MVC.Pages.Indexing.Models.Actions
{
    internal class MergeDialogModel : ActionFrontend
    {
        public override string Type => "merge";

        public string MasterItemId { get; }

        public MergeDialogModel(MergeDialog mergeDialog)
        {
            // A null mergeDialog throws NullReferenceException here.
            MasterItemId = mergeDialog.MasterItemId;
        }
    }
}
