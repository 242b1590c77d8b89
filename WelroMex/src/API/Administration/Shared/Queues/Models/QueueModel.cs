using System;
using Newtonsoft.Json;
using WelroMex.Util.Serialization.Json;
using Permission = WelroMex.API.Administration.Shared.Permissions.Models.Permission;

namespace WelroMex.API.Administration.Shared.Queues.Models
{
    /// <summary>
    /// A queue type of a page as the administration edits it; "type" tells shared from personal.
    /// A new queue type comes without an Id.
    /// </summary>
    [JsonConverter(typeof(QueueModelConverter))]
    public abstract class QueueModel
    {
        public abstract string Type { get; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// New work of the page goes to a queue of this type.
        /// </summary>
        public bool Default { get; set; }

        /// <summary>
        /// Who may work in the queues of this type; empty lets everyone.
        /// </summary>
        public Permission[] Permissions { get; set; } = new Permission[0];
    }

    public class SharedQueueModel : QueueModel
    {
        public override string Type => "shared";
    }

    public class PersonalQueueModel : QueueModel
    {
        public override string Type => "personal";
    }

    public class QueueModelConverter : DiscriminatorConverter<QueueModel>
    {
        public QueueModelConverter() : base(null)
        {
            AddMap<SharedQueueModel>("shared");
            AddMap<PersonalQueueModel>("personal");
        }
    }
}
