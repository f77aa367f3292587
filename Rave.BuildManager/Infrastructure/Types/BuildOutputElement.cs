using System;
using System.Xml.Linq;
using Rave.BuildManager.Infrastructure.Enums;

namespace Rave.BuildManager.Infrastructure.Types
{
    /// <summary>
    /// One message of the metadata compiler's output: the element's name is its kind, its text
    /// the message, and the attributes file, type and object say where it arose, e.g.
    /// &lt;CompilerError file="WEAPONS.XML" type="SimpleSound" object="SHOT"&gt;...&lt;/CompilerError&gt;.
    /// </summary>
    public class BuildOutputElement
    {
        private readonly XElement m_element;

        public BuildOutputElement(XElement element)
        {
            m_element = element;
            ElementType type;
            OutputElementType = Enum.TryParse(element.Name.LocalName, out type) ? type : ElementType.Information;
        }

        public ElementType OutputElementType { get; private set; }

        public string Message
        {
            get { return m_element.Value.Trim(); }
        }

        public void GetFriendlyContextElements(out string fileName, out string typeName, out string objectName)
        {
            fileName = (string)m_element.Attribute("file");
            typeName = (string)m_element.Attribute("type");
            objectName = (string)m_element.Attribute("object");
        }

        public override string ToString()
        {
            string objectName = (string)m_element.Attribute("object");
            return string.IsNullOrEmpty(objectName)
                       ? string.Format("{0}: {1}", OutputElementType, Message)
                       : string.Format("{0}: {1} ({2})", OutputElementType, Message, objectName);
        }
    }
}
