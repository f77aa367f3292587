using System.Drawing;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for an object of the hierarchy; an object that no longer exists is shown
    /// red as an invalid reference.
    /// </summary>
    public class ObjectNode : HierarchyNode
    {
        public ObjectNode(IObjectInstance objectInstance, bool appendType)
        {
            ObjectInstance = objectInstance;
            if (objectInstance == null)
            {
                ObjectName = InvalidReference;
                ForeColor = Color.Red;
                return;
            }
            ObjectName = objectInstance.Name;
            if (appendType)
            {
                Text = objectInstance.Name + " (" + objectInstance.TypeName + ")";
            }
            if (!objectInstance.IsReadOnly)
            {
                ForeColor = Color.DarkRed;
            }
        }

        public IObjectInstance ObjectInstance { get; private set; }
    }
}
