namespace WelroMex.New_Core.Types
{
    /// <summary>
    /// Values follow member position, so inserting a member shifts every later value.
    /// </summary>
    public enum PageType
    {
        BCG, //Barcode Generator
        FUA, //File Upload Action
        FAA, //File Access Action
        RIA, //Records Indexing Action
        CBG, //Custom Barcode Generator
        MTF, //Manage Template FIles
        DFA, //Digital Forms Actions
        WSA, //Web services Actions
        QLA, //Quick Link Actions
        
    }
}
