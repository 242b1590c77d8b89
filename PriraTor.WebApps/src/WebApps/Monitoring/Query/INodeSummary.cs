using System;

namespace PriraTor.WebApps.Monitoring.Query
{
    /// <summary>
    /// A node: its id, its name, when it last changed and, for a folder, how many entries it holds
    /// (null for a file).
    /// </summary>
    public interface INodeSummary
    {
        string Id { get; }

        string Name { get; }

        DateTimeOffset? Modified { get; }

        int? Items { get; }
    }

    /// <summary>
    /// A node seen from its parent: its kind ("directory" or "file") and, for a folder, how many
    /// entries it holds (null for a file).
    /// </summary>
    public interface INodeChild
    {
        string Id { get; }

        string Name { get; }

        string Type { get; }

        DateTimeOffset? Modified { get; }

        int? Children { get; }
    }

    public class Node : INodeSummary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public int? Items { get; set; }
    }

    public class NodeChild : INodeChild
    {
        public const string DirectoryType = "directory";
        public const string FileType = "file";

        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public int? Children { get; set; }
    }
}
