/*
 * Describes one indexed item for display: name, id, size, creation time, thumbnail and detail
 * link, a history of events with user and time, metadata entries, and upload and processing state.
 * Metadata is polymorphic: each subclass of IndexingItemMetadataModel returns its own fixed Type
 * string ("single", "multiple" or "table"), and that string tells the shapes apart. Table metadata
 * holds rows of further metadata models, so a cell can be any metadata kind.
 */
using System;

namespace WelroMex.MVC.Models.RIA
{
    public class IndexingItemModel
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public long Size { get; set; }
        public DateTimeOffset Created { get; set; }
        public string Thumbnail { get; set; }
        public string DetailUrl { get; set; }
        public IndexingHistoryEventInstance[] IndexingHistory { get; set; }
        public IndexingItemMetadataModel[] Metadata { get; set; }
        public UploadStateModel UploadState { get; set; }
        public CurrentlyProcessingModel CurrentlyProcessing { get; set; }
    }

    public class CurrentlyProcessingModel
    {
        public IndexingUserModel User { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class UploadStateModel
    {
        /// <summary>
        /// Plain DateTime without an offset, unlike the DateTimeOffset timestamps used elsewhere in
        /// this file.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }

    public class SingleValueItemMetadataModel : IndexingItemMetadataModel
    {
        /// <summary>
        /// Fixed type tag returned by Type; it is shared by every instance of this class.
        /// </summary>
        private static string _type = "single";

        public override string Type
        {
            get { return _type; }
        }

        public string Value { get; set; }
    }

    public class MultipleValueItemMetadataModel : IndexingItemMetadataModel
    {
        private static string _type = "multiple";

        public override string Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Starts as an empty array, so Values is not null unless it is assigned null.
        /// </summary>
        public string[] Values { get; set; } = new string[0];
    }

    public class TableValueItemMetadataModel : IndexingItemMetadataModel
    {
        private static string _type = "table";

        public ColumnRowItemMetadataModel[] Columns { get; set; }
        /// <summary>
        /// Jagged array: each inner array is one row, and its cells may be any metadata subclass,
        /// including another table.
        /// </summary>
        public IndexingItemMetadataModel[][] Rows { get; set; }

        public override string Type
        {
            get { return _type; }
        }
    }

    public class ColumnRowItemMetadataModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public abstract class IndexingItemMetadataModel
    {
        /// <summary>
        /// Each concrete subclass supplies a constant string here, so one instance's Type never
        /// changes.
        /// </summary>
        public abstract string Type { get; }

        public bool ShowInSummary { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }

    public class IndexingHistoryEventInstance
    {
        public IndexingHistoryEventModel Event { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public IndexingUserModel User { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// Adds a Status string to the base history event.
    /// </summary>
    public class UploadItemIndexingHistoryEventInstance : IndexingHistoryEventInstance
    {
        public string Status { get; set; }
    }

    public class IndexingUserModel
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class IndexingHistoryEventModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
