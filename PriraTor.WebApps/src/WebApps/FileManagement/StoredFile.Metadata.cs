using System.Collections.Generic;
using Newtonsoft.Json;
using NodaTime;
using NodaTime.Serialization.JsonNet;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// Metadata and history are kept in the index row as JSON that names the classes of their
    /// values, so they come back as what they were.
    /// </summary>
    internal partial class StoredFile
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        }.ConfigureForNodaTime(DateTimeZoneProviders.Tzdb);

        private List<IHistoryEvent> _history = new List<IHistoryEvent>();

        public IMetadataCollection Metadata { get; set; }

        public IEnumerable<IHistoryEvent> History => _history;

        public void AddHistory(IEnumerable<IHistoryEvent> events)
        {
            _history.AddRange(events);
        }

        partial void readIndex()
        {
            if (_inclusions.Metadata)
            {
                // A file stored without metadata reads as an empty collection.
                Metadata = _record.Metadata == null
                    ? new MetadataCollection()
                    : JsonConvert.DeserializeObject<IMetadataCollection>(_record.Metadata, JsonSettings);
            }

            if (_inclusions.History && _record.History != null)
            {
                _history = JsonConvert.DeserializeObject<List<IHistoryEvent>>(_record.History, JsonSettings);
            }
        }

        partial void writeIndex()
        {
            if (_inclusions.Metadata)
            {
                _record.Metadata = Metadata == null ? null : JsonConvert.SerializeObject(Metadata, typeof(IMetadataCollection), JsonSettings);
            }

            if (_inclusions.History)
            {
                _record.History = JsonConvert.SerializeObject(_history, JsonSettings);
            }
        }
    }
}
