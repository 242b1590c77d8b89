/*
 * Describes a form session for the client: its fields in two shapes, sections, URLs, a tracking id
 * and the actions the user may pick. Each SubmitAction names one action and flags whether it needs
 * validation, a payload and payment, all true unless set otherwise, with an optional interface and
 * free-form extra data.
 */
using System;
using System.Collections.Generic;
using WelroMex.Models.Shared;
using WelroMex.MVC.Forms.Fields.Vue;
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Forms.Models
{
    public class SessionModel
    {
	    public ItemMetaDataField[]? Fields { get; set; }

        public VueFieldModel[]? VueFields { get; set; }

        public string? Id { get; set; }

	    public string? Name { get; set; }

        public string? SubmitUrl { get; set; }

	    public string? TemplateId { get; set; }

	    public IEnumerable<SectionModel>? Sections { get; set; }

        /// <summary>
        /// id generated during display, used for tracking this session
        /// </summary>
        public Guid SessionId { get; set; }

        /// <summary>
        /// mutually exclusive submit actions
        /// </summary>
        public IEnumerable<SubmitAction>? Actions { get; set; }

	    public string? OpenUrl { get; set; }
	}


	public class SubmitAction
	{
		public string? Id { get; set; }

		public bool RequiresValidation { get; set; } = true;

		public bool RequiresPayload { get; set; } = true;

		public string? Name { get; set; }

		public string? Icon { get; set; }

		public string? Style { get; set; }

		public bool RequiresPayment { get; set; } = true;

        public ActionInterface? Interface { get; set; }

        /// <summary>
        /// Starts as an empty dictionary rather than null, so entries can be added without a null
        /// check.
        /// </summary>
        public IDictionary<string, string?> AdditionalData { get; set; } = new Dictionary<string, string?>();
	}
}
