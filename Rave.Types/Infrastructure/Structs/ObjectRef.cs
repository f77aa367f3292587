using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Infrastructure.Structs
{
    /// <summary>
    /// A reference from an object to another: the field node holding the name and the object it
    /// names (null when the name resolves to nothing).
    /// </summary>
    public struct ObjectRef
    {
        public ObjectRef(IObjectInstance objectInstance, XmlNode node)
        {
            ObjectInstance = objectInstance;
            Node = node;
        }

        public IObjectInstance ObjectInstance { get; set; }
        public XmlNode Node { get; set; }
    }
}
