/*
 * Wraps one XML element of a template as a proxy object and resolves the object references held in
 * its fields. The constructor stores the element, reads its name attribute and finds a type
 * definition by the element's tag name. ComputeReferences then matches each child element to a
 * field of that definition. A reference to another proxy in the same template becomes a child, and
 * that proxy's Parent is reset to this one. Any other reference is searched in the global object
 * lookup tables and recorded as an external reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;

namespace Rave.Types.Objects.Templates
{
	public class TemplateProxyObject : ITemplateProxyObject
	{
		#region events

		public event Action OnChildrenChanged;

		#endregion

		#region public members

		public ITemplate Template
		{
			get;
			private set;
		}

		public ITemplateProxyObject Parent
		{
			get;
			set;
		}

		public string Name
		{
			get;
			private set;
		}

		public XmlNode Node
		{
			get;
			private set;
		}

		public ITypeDefinition TypeDefinition
		{
			get;
			private set;
		}

		public string Type
		{
			get;
			private set;
		}

		public string TypeName
		{
			get;
			private set;
		}

		public IList<ITemplateProxyObject> Children
		{
			get;
			private set;
		}

		public IList<KeyValuePair<IObjectInstance, XmlNode>> ExternalReferences
		{
			get;
			private set;
		}

		/// <summary>
		/// Both lists are replaced first, so calling this again does not add duplicate entries.
		/// </summary>
		public bool ComputeReferences(bool suppressTypeErrors)
		{
			Children = new List<ITemplateProxyObject>();
			ExternalReferences = new List<KeyValuePair<IObjectInstance, XmlNode>>();
			return ComputeReferences(Node, TypeDefinition.Fields, suppressTypeErrors);
		}

		/// <summary>
		/// Only direct child nodes are checked, and the ExposeAs value must match exactly; nodes
		/// without attributes, such as text, are skipped.
		/// </summary>
		public bool ExposesFieldAs(string fieldAlias)
		{
			foreach( XmlNode child in Node.ChildNodes )
			{
				if(null == child.Attributes)
				{
					continue;
				}

				var exposeAsAttribute = child.Attributes["ExposeAs"];
				if(exposeAsAttribute != null && exposeAsAttribute.Value == fieldAlias)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region constructor

		public TemplateProxyObject(ITemplate template, ITemplateProxyObject parent, string type, XmlNode node, TypeDefinitions.Infrastructure.Interfaces.ITypeDefinitions typeDefinitions)
		{
			Template = template;
			Parent = parent;
            Type = type;
            Node = node;
            // An element without a name attribute makes this line throw.
            Name = node.Attributes["name"].Value;            
            TypeDefinition = typeDefinitions.FindTypeDefinition(Node.Name);
            TypeName = Node.Name;
            Children = new List<ITemplateProxyObject>();
            ExternalReferences = new List<KeyValuePair<IObjectInstance, XmlNode>>();
		}

		#endregion

		#region private members

		/// <summary>
		/// Always returns true. A child whose tag has no matching field throws instead, and an
		/// unresolved reference is reported unless suppressTypeErrors is set. Nested results are
		/// added to this same proxy's lists.
		/// </summary>
		private bool ComputeReferences(XmlNode node, IList<IFieldDefinition> fieldDefinitions, bool suppressTypeErrors)
		{
		    foreach( XmlNode childNode in node.ChildNodes )
		    {
		        string refName = childNode.InnerText;
		        // A child with no text is skipped before any field lookup, so an empty element
		        // never throws for an unknown field.
		        if(string.IsNullOrEmpty(refName))
		        {
		            continue;
		        }

		        IFieldDefinition currentFieldDef = fieldDefinitions.FirstOrDefault(f => f.Name.Equals(childNode.Name));
		        if(null == currentFieldDef)
		        {
		            throw new Exception("Failed to find field definition for node: " + childNode.Name);
		        }
				if (null != currentFieldDef.Units && currentFieldDef.Units.Equals("ObjectRef"))
				{
					// The first proxy in the template with this exact name wins.
					ITemplateProxyObject refObj = Template.ProxyObjects.FirstOrDefault(obj => obj.Name.Equals(refName));
					if (null != refObj)
					{
						Children.Add(refObj);
						refObj.Parent = this;
					}
					else
					{                        
                        // The BASE table for this bank's type is searched first; the indexer
                        // throws if that table is not registered.
                        ObjectLookupId lookupId = new ObjectLookupId(Template.TemplateBank.Type, "BASE");
                        Dictionary<string, IObjectInstance> objects = Rave.Instance.RaveInstance.ObjectLookupTables[lookupId];

                        IObjectInstance referencedObject;
                        if (!objects.TryGetValue(refName, out referencedObject))
                        {
                            // Try to find the object in any of the other registered banks
                            foreach (var instancedLookup in RaveInstance.ObjectLookupTables)
                            {
                                // Every table with the same type is skipped, not only the BASE
                                // one. A failed TryGetValue leaves referencedObject null, so the
                                // search continues, and the first table that holds the name ends
                                // it.
                                if(instancedLookup.Key.Type.Equals(lookupId.Type))
                                {
                                    continue;
                                }

                                if(instancedLookup.Value.TryGetValue(refName, out referencedObject))
                                {
                                    break;
                                }
                            }
                        }

						if (null != referencedObject)
						{
							ExternalReferences.Add(new KeyValuePair<IObjectInstance, XmlNode>(referencedObject, childNode));
						}
						else if (!suppressTypeErrors)
						{
							ErrorManager.HandleError("Failed to compute template proxy object ref: " + refName, false);
						}
					}
				}

				// This runs whether or not the field was also an object reference, so composite
				// fields are walked with their own field list.
				var compositeDef = currentFieldDef as ICompositeFieldDefinition;
				if (null != compositeDef)
				{
					ComputeReferences(childNode, compositeDef.Fields, suppressTypeErrors);
				}
		    }
		    return true;
		}

		#endregion

	}
}
