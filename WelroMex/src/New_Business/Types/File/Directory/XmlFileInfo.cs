/*
 * Reads a file name from the FileName child of an XML node. A null node is rejected at
 * construction.
 */
using System;
using System.Xml.Linq;

namespace WelroMex.New_Business.Types.File.Directory
{
    internal class XmlFileInfo : IFileInfo
    {
        public XmlFileInfo(XElement node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            // A missing FileName child gives a null FileName rather than an exception.
            FileName = node.Element("FileName")?.Value;
        }

        public string FileName { get; }
    }
}
