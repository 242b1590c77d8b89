/*
 * Deep-copies RIAPage instances through an XML serialize and deserialize round trip, then gives
 * the copy a fresh Id, a " (cloned)" name suffix, disabled state and a new Guid for every queue
 * type. Any other page type gives null.
 */
using System.Linq;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using Serilog;

namespace WelroMex.Pages
{
	public class IndexingPageCloner : IPageCloner<IAppPage>
	{
		private static readonly XmlSerializer Serialiser = new XmlSerializer(typeof(RIAPage));
		private readonly ILogger _logger = Log.ForContext<IndexingPageCloner>();

		public IAppPage Clone(IAppPage page)
		{
			if (!(page is RIAPage ria))
			{
				return null;
			}

			var cloned = clone(ria);
			cloned.Id =  System.Guid.NewGuid().ToString();
			cloned.Name = cloned.Name + " (cloned)";
			cloned.Enabled = false;

			duplicateQueueTypes(cloned);

			return cloned;
		}

		private void duplicateQueueTypes(RIAPage cloned)
		{
			_logger.Debug("Creating new queue types, and applying updated Id's where required");

			// Create a table of original id -> new id for every queue type
			var newIdsByOldId = cloned.Queues.ToDictionary(q => q.Id, q => System.Guid.NewGuid());
			foreach (var queueType in cloned.Queues)
			{
				_logger.Verbose("Queue Type {sourceId} becoming {targetId}", queueType.Id, newIdsByOldId[queueType.Id]);
				queueType.Id = newIdsByOldId[queueType.Id];
			}
		}

		private RIAPage clone(RIAPage ria)
		{
			using (var tmp = new System.IO.MemoryStream())
			{
				Serialiser.Serialize(tmp, ria);
				// Rewinds so Deserialize reads what was just written from its start.
				tmp.Position = 0;
				return (RIAPage) Serialiser.Deserialize(tmp);
			}
		}
	}
}
