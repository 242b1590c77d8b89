/*
 * A MediatR request, answered by ApproveFormResponse, that carries a form id and the posted
 * name/value collection. It also holds string constants for an action key and four action values:
 * approve, reject, delete and cancel.
 */
using System;
using System.Collections.Specialized;
using MediatR;

namespace WelroMex.MVC.Forms.Requests
{
    public class ApproveFormRequest : IRequest<ApproveFormResponse>
    {
        /// <summary>
        /// Stored as constants so every reader and writer of the key uses the same string.
        /// </summary>
        public const string ActionKey = "ewa.action";
        
        public struct Actions
        {
            public const string Approve = "approve";
            public const string Reject = "reject";
            public const string Delete = "delete";
            public const string Cancel = "cancel";
        }
        
        public Guid FormId { get; }
        public NameValueCollection Form { get; }
        
        public ApproveFormRequest(Guid formId, NameValueCollection form)
        {
            FormId = formId;
            Form = form;
        }
    }
}
