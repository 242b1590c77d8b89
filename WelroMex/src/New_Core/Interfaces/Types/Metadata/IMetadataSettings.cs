/*
 * Metadata settings tagged with a string type.
 */
using System;

namespace WelroMex.New_Core.Interfaces.Types.Metadata
{
    public interface IMetadataSettings
    {
        string Type { get;  }
    }
}
