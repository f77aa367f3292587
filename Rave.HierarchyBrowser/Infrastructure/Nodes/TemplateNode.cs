using System.Drawing;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for one object of a template; a missing one is shown red as an invalid
    /// reference.
    /// </summary>
    public class TemplateNode : HierarchyNode
    {
        public TemplateNode(ITemplateProxyObject proxyObject)
        {
            ProxyObject = proxyObject;
            if (proxyObject == null)
            {
                ObjectName = InvalidReference;
                ForeColor = Color.Red;
            }
            else
            {
                ObjectName = proxyObject.Name;
            }
        }

        public ITemplateProxyObject ProxyObject { get; private set; }
    }
}
