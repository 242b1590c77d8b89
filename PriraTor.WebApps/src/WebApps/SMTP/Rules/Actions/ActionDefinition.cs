using System.Xml.Serialization;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    /// <summary>
    /// What a rule does with a matching message. Each kind has its runner
    /// (<see cref="IActionRunner{TAction}"/>); the includes let the settings file hold any kind.
    /// </summary>
    [XmlInclude(typeof(RelayActionDefinition))]
    [XmlInclude(typeof(DeleteActionDefinition))]
    [XmlInclude(typeof(IndexingActionDefinition))]
    public abstract class ActionDefinition
    {
    }

    /// <summary>
    /// Forwards the message, with its envelope, to another SMTP host. The credentials are used
    /// when RequiresAuthentication is set.
    /// </summary>
    public class RelayActionDefinition : ActionDefinition
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool RequiresAuthentication { get; set; }

        public bool RequiresSsl { get; set; }
    }

    /// <summary>
    /// Removes the message content.
    /// </summary>
    public class DeleteActionDefinition : ActionDefinition
    {
    }

    /// <summary>
    /// Hands the message to an indexing queue: the queue, else the queue of the queue type, else
    /// the page's default queue.
    /// </summary>
    public class IndexingActionDefinition : ActionDefinition
    {
        public string PageId { get; set; }

        public string QueueTypeId { get; set; }

        public string QueueId { get; set; }

        public string QueueName { get; set; }
    }
}
