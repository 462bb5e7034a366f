// Stand-in for the Windows runtime's XML document: it parses with System.Xml, so bad XML throws.
namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        internal System.Xml.XmlDocument Document { get; } = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            Document.LoadXml(xml);
        }
    }
}
