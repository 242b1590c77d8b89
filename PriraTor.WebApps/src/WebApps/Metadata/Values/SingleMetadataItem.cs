/*
 * Holds one text value, which may be null; ToString returns that value unchanged, so it can be
 * null too.
 */
namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// Metadata holding one text value.
    /// </summary>
    public class SingleMetadataItem : MetadataItemBase
    {
        public SingleMetadataItem(string id, string value = null) : base(id)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override object Clone() => CloneBase(new SingleMetadataItem(Id, Value));

        public override string ToString() => Value;
    }
}
