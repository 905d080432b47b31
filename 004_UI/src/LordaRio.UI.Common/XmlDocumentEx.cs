using System.Xml;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The XML document type of the product and user resource files.
    /// </summary>
    public class XmlDocumentEx : XmlDocument
    {
    }
}
