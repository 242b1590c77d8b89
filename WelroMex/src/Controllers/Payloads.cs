/*
 * Builds processor payloads in layers. A generic base holds the page and context, the RIA base
 * adds an action item and an action, and sealed subclasses fix that action to Submit, Reject or
 * Route. RIA payloads report the RIA module's type string.
 */
using PriraTor.WebApps.Core.Metadata;
using WelroMex.Models.Settings.AppPages;
using System.Web.Mvc;

namespace WelroMex.Controllers
{
	public abstract class BasePageProcessorPayload<TPage> : IPageProcessorPayload
		where TPage : IAppPage
	{
		public abstract string Type { get; }

		public TPage Page { get; }

		protected BasePageProcessorPayload(TPage page, IProcessorContext context)
		{
			Page = page;
			Context = context;
		}

		public IProcessorContext Context { get; }
	}

	public abstract class RIAPageProcessorPayload : BasePageProcessorPayload<RIAPage>
	{
		/// <summary>
		/// Protected internal, so the RIA module in this assembly reads it.
		/// </summary>
		protected internal RIAActionItem ActionItem { get; }
		
		protected RIAPageProcessorPayload(RIAPage page, RIAActionItem actionItem, RIAProcessAction action) : base(page, null)
		{
			ActionItem = actionItem;
			Action = action;
		}

		public override string Type => RIAPageProcessorModule._Type;

		public RIAProcessAction Action { get; }
	}

	public class RIAActionItem
	{
		/// <summary>
		/// Only code in this assembly sets the file name, while metadata and file are publicly
		/// settable.
		/// </summary>
		public string Filename { get; internal set; }
		public IMetadataCollection Metadata { get; set; }
		public System.IO.FileInfo File { get; set; }
	}

	public class BasicMetadataValue : IMetadataValue
	{
		/// <summary>
		/// Id and value are fixed here and cannot change afterward.
		/// </summary>
		public BasicMetadataValue(string id, string value)
		{
			Id = id;
			Value = value;
		}

		public string Id { get; }
		public string Value { get; }
	}

	public sealed class RIAPageSubmitProcessorPayload : RIAPageProcessorPayload
	{
		/// <summary>
		/// Each sealed subclass fixes Action through its base call, so the module's action switch
		/// follows the payload's class.
		/// </summary>
		public RIAPageSubmitProcessorPayload(RIAPage page, RIAActionItem item) : base(page, item, RIAProcessAction.Submit)
		{
		}
	}

	public sealed class RIAPageRejectProcessorPayload : RIAPageProcessorPayload
	{
		public RIAPageRejectProcessorPayload(RIAPage page, RIAActionItem actionItem) : base(page, actionItem, RIAProcessAction.Reject)
		{
		}
	}
	public sealed class RIAPageRouteProcessorPayload : RIAPageProcessorPayload
	{
		public RIAPageRouteProcessorPayload(RIAPage page, RIAActionItem actionItem, string routeTargetPage = null) : base(page, actionItem, RIAProcessAction.Route)
		{
		}
	}
}
