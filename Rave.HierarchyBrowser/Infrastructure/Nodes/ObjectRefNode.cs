using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for an object as another object (the referencer) refers to it through a
    /// field element (ReferenceNode).
    /// </summary>
    public class ObjectRefNode : ObjectNode
    {
        public ObjectRefNode(IObjectInstance objectInstance, IObjectInstance referencer, XmlNode referenceNode, bool appendType)
            : base(objectInstance, appendType)
        {
            Referencer = referencer;
            ReferenceNode = referenceNode;
        }

        public IObjectInstance Referencer { get; private set; }
        public XmlNode ReferenceNode { get; private set; }
    }
}
