/*
 * Tree node for a template proxy object and its annotation node. A null proxy is shown in red as
 * an invalid reference; otherwise the node takes the proxy's name.
 */
using System.Drawing;
using Rave.Core.Interfaces.Objects.Templates;
using Rave.Core.Objects;

namespace Rave.Core.HeirarchyNodes {
	public class TemplateNode : HeirarchyNode {
		

		public TemplateNode(ITemplateProxyObject proxyObject, ObjectAnnotationNode annotationNode) {
			ProxyObject = proxyObject;
			ImageIndex = 0;
			if (proxyObject == null) {
				ObjectName = InvalidReference;
				ForeColor = Color.Red;
			} else
				ObjectName = proxyObject.Name;
			AnnotationNode = annotationNode;
		}

		public ITemplateProxyObject ProxyObject { get; private set; }
		public ObjectAnnotationNode AnnotationNode { get; private set; }
	}
}
