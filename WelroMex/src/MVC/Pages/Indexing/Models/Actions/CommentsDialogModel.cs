/*
 * Frontend descriptor for the comments action, tagged "comments". The constructor takes a
 * CommentsDialog but copies nothing from it, so the Type tag is the only data this object carries.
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
    internal class CommentsDialogModel : ActionFrontend
    {
        public override string Type => "comments";
        
        public CommentsDialogModel(CommentsDialog commentsDialog)
        {
        }
    }
}
