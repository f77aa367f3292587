/*
 * Declares one object inside a template. It exposes its XML node, type and type definition, and
 * its place in a tree of proxy objects through Parent and Children. It also lists the object
 * instances outside the template that refer to it, each paired with the XML node holding that
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.Types.Infrastructure.Interfaces.Objects.Templates
{
    /// <summary>
    /// One object inside a template, standing for the object each template instance makes.
    /// </summary>
    public interface ITemplateProxyObject
    {
        event Action OnChildrenChanged;

        IList<ITemplateProxyObject> Children { get; }
        IList<KeyValuePair<IObjectInstance, XmlNode>> ExternalReferences { get; }
        string Name { get; }
        XmlNode Node { get; }
        ITemplateProxyObject Parent { get; set; }
        ITemplate Template { get; }
        string Type { get; }
        ITypeDefinition TypeDefinition { get; }
        string TypeName { get; }

        /// <summary>
        /// ComputeReferences reports success as a bool, and the flag says whether type errors are
        /// held back.
        /// </summary>
        bool ComputeReferences(bool suppressTypeErrors);
        bool ExposesFieldAs(string fieldAlias);
    }
}
