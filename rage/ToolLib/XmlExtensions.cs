using System.Xml;
using System.Xml.Linq;

namespace rage.ToolLib
{
    /// <summary>
    /// Moves an XML document between the System.Xml and LINQ to XML forms.
    /// </summary>
    public static class XmlExtensions
    {
        public static XDocument ToXDoc(this XmlDocument document)
        {
            using (var reader = new XmlNodeReader(document))
            {
                return XDocument.Load(reader);
            }
        }

        public static XmlDocument ToXmlDoc(this XDocument document)
        {
            var xmlDocument = new XmlDocument();
            using (XmlReader reader = document.CreateReader())
            {
                xmlDocument.Load(reader);
            }
            return xmlDocument;
        }
    }
}
