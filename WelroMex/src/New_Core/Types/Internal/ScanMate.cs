using WelroMex.New_Core.Interfaces.Services;

namespace WelroMex.New_Core.Types.Internal
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Wraps the metadata object as it appears in a response. Every field, numeric ones included,
    /// is a string, so callers have to parse values.
    /// </summary>
    public class ScanMateImageMetadataResponseModel
    {
        public ScanMateImageMetadata Metadata { get; set; }
    }


    public class ScanMateImageMetadata
    {
        public string ImageNum { get; set; }
        public string SheetNum { get; set; }
        public string PaperSource { get; set; }
        public string ImageSize { get; set; }
        public string ImageWidth { get; set; }
        public string ImageHeight { get; set; }
        public string XResolution { get; set; }
        public string YResolution { get; set; }
        public string BitDepth { get; set; }
    }

    /// <summary>
    /// With a DataContract serializer only DataMember properties are read or written.
    /// </summary>
    [DataContract]
    public class ScanMateSessionResponseModel
    {
        [DataMember]
        public ScanMateStatusModel Status { get; set; }

        [DataMember]
        public ScanMateConfigurationModel Configuration { get; set; }
    }

    [DataContract]
    public class ScanMateConfigurationModel
    {
        [DataMember]
        public int DPI { get; set; }

        [DataMember]
        public string ScanSide { get; set; }

        [DataMember]
        public string ColorModel { get; set; }

        /// <summary>
        /// An int as received, not a bool; the same goes for PaperDetected.
        /// </summary>
        [DataMember]
        public int SkipBlankPages { get; set; }
    }

    [DataContract]
    public class ScanMateStatusModel
    {
        [DataMember]
        public int NumImagesStored { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string LastError { get; set; }

        [DataMember]
        public int PaperDetected { get; set; }
    }

    public class ScanMateSession : IDriverSession
    {
        public string Id { get; internal set; }

        public bool Connected { get; internal set; }
    }

    [DataContract]
    public class ScanMateCreateSessionResponseModel
    {
        /// <summary>
        /// Name pins the wire name, so renaming the property does not change the payload.
        /// </summary>
        [DataMember(Name = "SessionId")]
        public string SessionId { get; set; }
    }

    [DataContract]
    public class ScanMateCreateSessionRequestModel
    {
        /// <summary>
        /// Sent under the wire name "OCPUserName"; only this assembly can set it.
        /// </summary>
        [DataMember(Name = "OCPUserName")]
        public string Username { get; internal set; }
    }
}
