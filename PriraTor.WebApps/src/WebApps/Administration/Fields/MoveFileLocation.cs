namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A named folder that items can be moved to.
    /// </summary>
    public class MoveFileLocation
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Location { get; set; }
    }
}
