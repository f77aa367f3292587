using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.PropertiesTree.Nodes
{
    /// <summary>
    /// What a row of a repeating composite field stands for: the list of occurrences (Element null,
    /// entries can be added to ParentElement) or one occurrence (Element, which can be removed).
    /// </summary>
    public class CompositeFieldNode
    {
        public CompositeFieldNode(IObjectInstance objectInstance, ICompositeFieldDefinitionInstance field, XmlNode parentElement, XmlNode element)
        {
            ObjectInstance = objectInstance;
            Field = field;
            ParentElement = parentElement;
            Element = element;
        }

        public IObjectInstance ObjectInstance { get; private set; }
        public ICompositeFieldDefinitionInstance Field { get; private set; }
        public XmlNode ParentElement { get; private set; }
        public XmlNode Element { get; private set; }
    }
}
