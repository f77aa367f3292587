/*
 * Reads XML type-definition files into a model of object types, their fields and enums, and builds
 * default XML for new objects of those types. TypeDefinitions.Load reads each file, optionally
 * validating it against a schema, and makes a TypeDefinition for each "TypeDefinition" element and
 * an EnumDefinition for each "Enum" element; each type parses its own fields, and composite fields
 * nest further fields. After all files are read, each type's inherited fields are placed ahead of
 * its own. The instance classes pair a field definition with a per-use default value and forward
 * the other properties to the shared definition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Rave.Core {
	public class CompositeFieldDefinition:FieldDefinition {
		public CompositeFieldDefinition(XmlNode definition, TypeDefinition typeDefinition)
			: base(definition, typeDefinition) {
			// A maxOccurs value of 0 is treated as 1, so a composite is single unless the
			// attribute gives a larger count.
			MaxOccurs = GetIntegerAttributeValue(definition, "maxOccurs");
			if (MaxOccurs == 0)
				MaxOccurs = 1;
			// Nested fields are parsed with the owning type definition rather than with this
			// composite, so they belong to the same type.
			Fields = ParseFieldDefinitions(definition, TypeDefinition);
		}

		public FieldDefinition[] Fields { get; private set; }
		public int MaxOccurs { get; private set; }

		/// <summary>
		/// True when any nested field, searched recursively, contains an object reference; an empty
		/// Fields array gives false.
		/// </summary>
		public override bool  DoesFieldContainObjectRef() {
			return Fields.Any(f => f.DoesFieldContainObjectRef());
		}

		public FieldDefinition FindFieldDefinition(string fieldName) {
			return Fields.FirstOrDefault(f => f.Name == fieldName);
		}

		public override XmlNode GenerateDefaultXmlNode(XmlNode parentNode) {
			return GenerateDefaultXmlNode(parentNode, false);
		}

		/// <summary>
		/// A repeating composite, for example MaxOccurs 4, yields no default element unless force
		/// is set, and then null is returned; otherwise a new element is appended and each nested
		/// field adds its own default beneath it.
		/// </summary>
		public XmlNode GenerateDefaultXmlNode(XmlNode parentNode, bool force) {
			if (MaxOccurs == 1 || force) {
				XmlNode node = parentNode.OwnerDocument.CreateElement(Name);
				parentNode.AppendChild(node);
				foreach (FieldDefinition fieldDefinition in Fields) {
					fieldDefinition.GenerateDefaultXmlNode(node);
				}
				return node;
			}
			return null;
		}
	}

	public class SimpleFieldDefinition:FieldDefinition {
		public SimpleFieldDefinition(XmlNode definition, TypeDefinition typeDefinition)
			: base(definition, typeDefinition) {
			Min = GetFloatAttributeValue(definition, "min");
			Max = GetFloatAttributeValue(definition, "max");
			EnumName = GetAttributeValue(definition, "enum");
			Length = GetIntegerAttributeValue(definition, "length");
		}

		public string EnumName { get; private set; }
		public int Length { get; private set; }
		public float Max { get; private set; }
		public float Min { get; private set; }

		/// <summary>
		/// A field with no default value is left out of the generated XML, and null is returned.
		/// </summary>
		public override XmlNode GenerateDefaultXmlNode(XmlNode parentNode) {
			if (DefaultValue != null) {
				XmlNode node = parentNode.OwnerDocument.CreateElement(Name);
				node.InnerText = DefaultValue;
				parentNode.AppendChild(node);
				return node;
			}
			return null;
		}
	}

	public class TypeDefinition {
		private List<TypeDefinition> m_descendantTypes;
		/// <summary>
		/// The "name" attribute is required, since its absence makes Attributes["name"] null;
		/// isAbstract is true only for the exact value "yes".
		/// </summary>
		public TypeDefinition(XmlNode definition, TypeDefinitions typeDefinitions) {
			TypeDefinitions = typeDefinitions;
			Name = definition.Attributes["name"].Value;
			InheritsFrom = definition.Attributes["inheritsFrom"] != null ? definition.Attributes["inheritsFrom"].Value : null;
			Group = definition.Attributes["group"] != null ? definition.Attributes["group"].Value : null;
			Description = definition.Attributes["description"] != null ? definition.Attributes["description"].Value : null;
			IsAbstract = definition.Attributes["isAbstract"] != null && definition.Attributes["isAbstract"].Value == "yes";
			Fields = FieldDefinition.ParseFieldDefinitions(definition, this);

			// The flags come from the fields present at construction, which are the type's own
			// fields, as Load adds inherited fields later; a field holding an object reference is
			// not checked further for WaveRef or BankRef units.
			foreach (FieldDefinition fieldDefinition in Fields) {
				if (fieldDefinition.DoesFieldContainObjectRef())
					ContainsObjectRef = true;
				else if (fieldDefinition.Units == "WaveRef")
					ContainsWaveRef = true;
				else if (fieldDefinition.Units == "BankRef")
					ContainsBankRef = true;
			}
		}

		public bool ContainsBankRef { get; private set; }
		public bool ContainsObjectRef { get; private set; }
		public bool ContainsWaveRef { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// The setter is public because Load replaces this array with the merged parent-plus-own
		/// fields.
		/// </summary>
		public FieldDefinition[] Fields { get; set; }
		public string Group { get; private set; }
		public string InheritsFrom { get; private set; }
		public bool IsAbstract { get; private set; }
		public string Name { get; private set; }
		public TypeDefinitions TypeDefinitions { get; private set; }

		public FieldDefinition FindFieldDefinition(string fieldName) {
			return Fields.FirstOrDefault(f => f.Name == fieldName);
		}

		/// <summary>
		/// Keeps the order of Fields, so after Load the inherited matches come first.
		/// </summary>
		public FieldDefinition[] FindObjectRefFields() {
			var list = new ArrayList();
			foreach (FieldDefinition fieldDefinition in Fields) {
				if (fieldDefinition.DoesFieldContainObjectRef())
					list.Add(fieldDefinition);
			}
			return (FieldDefinition[])list.ToArray(typeof(FieldDefinition));
		}

		/// <summary>
		/// The element is named after the type and carries the given soundName as its "name"
		/// attribute; it is created in parentDoc but not appended to it.
		/// </summary>
		public XmlNode GenerateDefaultXmlNode(XmlDocument parentDoc, string soundName) {
			XmlNode xmlNode = parentDoc.CreateElement(Name);
			XmlAttribute xmlAttr = parentDoc.CreateAttribute("name");
			xmlAttr.Value = soundName;
			xmlNode.Attributes.Append(xmlAttr);
			foreach (FieldDefinition fieldDefinition in Fields) {
				fieldDefinition.GenerateDefaultXmlNode(xmlNode);
			}
			return xmlNode;
		}

		/// <summary>
		/// Computed on the first call and kept for the life of this object. The list starts with
		/// this type, then adds each type whose InheritsFrom chain reaches this type's name. For
		/// example, with C inheriting from B and B from A, a call on A walks C to B, finds
		/// B.InheritsFrom equal to "A", and adds C.
		/// </summary>
		public IEnumerable<TypeDefinition> GetDescendantTypes() {
			if (m_descendantTypes == null) {
				m_descendantTypes = new List<TypeDefinition> { this };
				foreach (TypeDefinition objectType in TypeDefinitions.ObjectTypes) {
					for (TypeDefinition searchType = objectType; !string.IsNullOrEmpty(searchType.InheritsFrom);
					     searchType = TypeDefinitions.FindTypeDefinition(searchType.InheritsFrom)) {
						if (searchType.InheritsFrom == Name) {
							m_descendantTypes.Add(objectType);
							break;
						}
					}
				}
			}
			return m_descendantTypes;
		}

		/// <summary>
		/// Gives each non-empty display group once, sorted with the default string comparison.
		/// </summary>
		public List<string> GetDisplayGroups() {
			var groups = new HashSet<string>();
			foreach (FieldDefinition fieldDefinition in Fields) {
				if (!string.IsNullOrEmpty(fieldDefinition.DisplayGroup))
					groups.Add(fieldDefinition.DisplayGroup);
			}
			var plainList = groups.ToList();
			plainList.Sort();
			return plainList;
		}

		public override string ToString() {
			return Name;
		}
	}

	public class TypeDefinitions {
		/// <summary>
		/// Shared by every instance and by the static validation handler, and cleared at the start
		/// of each Load.
		/// </summary>
		private static readonly System.Text.StringBuilder ms_errorMessage;
		private readonly string m_schemaPath;
		static TypeDefinitions() {
			ms_errorMessage = new System.Text.StringBuilder();
			// Keys are compared without regard to case; nothing in this class fills the
			// dictionary.
			AllTypeDefinitions = new Dictionary<string, TypeDefinitions>(System.StringComparer.OrdinalIgnoreCase);
		}

		public TypeDefinitions(string[] filePaths, string schemaPath) {
			// A non-empty schema path is turned into a local path through the asset manager, so
			// the asset manager must be set before construction.
			m_schemaPath = string.IsNullOrEmpty(schemaPath) ? null : AssetManager.GetAssetManager().GetLocalPath(schemaPath);
			Load(filePaths);
		}

		public static Dictionary<string, TypeDefinitions> AllTypeDefinitions { get; private set; }
		public EnumDefinition[] Enums { get; private set; }
		public string[] FilePaths { get; private set; }
		public TypeDefinition[] ObjectTypes { get; private set; }
		public string SchemaPath { get { return m_schemaPath; } }

		public EnumDefinition FindEnumDefinition(string enumName) {
			return Enums.FirstOrDefault(ed => ed.Name == enumName);
		}

		public TypeDefinition FindTypeDefinition(string typeName) {
			return ObjectTypes.FirstOrDefault(t => t.Name == typeName);
		}

		/// <summary>
		/// Uses the type set of the field's own type. The result holds the non-abstract types among
		/// the allowed type and its descendants, sorted by name; it is empty when AllowedType is
		/// empty or not found.
		/// </summary>
		public List<TypeDefinition> GetAllowedTypes(FieldDefinition fieldDef) {
			if (!string.IsNullOrEmpty(fieldDef.AllowedType)) {
				TypeDefinitions defs = fieldDef.TypeDefinition.TypeDefinitions;
				TypeDefinition typeDefinition = defs.FindTypeDefinition(fieldDef.AllowedType);
				if (typeDefinition != null) {
					List<TypeDefinition> descendants = typeDefinition.GetDescendantTypes().Where(descendantType => !descendantType.IsAbstract).ToList();
					if (descendants.Count > 0)
						descendants.Sort((x, y) => string.Compare(x.Name, y.Name));
					return descendants;
				}
			}

			return new List<TypeDefinition>();
		}

		public void Load(string[] filePaths) {
			// Clearing stops errors from an earlier load being reported again.
			ms_errorMessage.Remove(0, ms_errorMessage.Length);
			FilePaths = filePaths;
			var typeDefList = new ArrayList();
			var enumList = new ArrayList();
			var defaultSchemas = new System.Xml.Schema.XmlSchemaSet();
			XmlTextReader schemaReader = null;
			var settings = new XmlReaderSettings();
			if (!string.IsNullOrEmpty(SchemaPath)) {
				// The latest schema is fetched before it is read; a fetch failure is reported and
				// loading goes on.
				GetLatest(SchemaPath);
				schemaReader = new XmlTextReader(SchemaPath);
				schemaReader.XmlResolver = null;
				defaultSchemas.Add(null, schemaReader);
				// Without a schema path the reader settings keep their defaults and the files are
				// read without validation.
				settings.ValidationType = ValidationType.Schema;
				settings.Schemas = defaultSchemas;
			}
			foreach (string fileName in filePaths) {
				GetLatest(fileName);
				var xmlDoc = new XmlDocument();
				try {
					// Validation problems do not throw; the handler collects them for a single
					// report after all files are read.
					settings.ValidationEventHandler += settings_ValidationEventHandler;
					var xmlTextReader = new XmlTextReader(fileName);
					xmlTextReader.XmlResolver = null;
					XmlReader reader = XmlReader.Create(xmlTextReader, settings);
					xmlDoc.Load(reader);
					reader.Close();
					xmlTextReader.Close();
					settings.ValidationEventHandler -= settings_ValidationEventHandler;
				} catch (System.Exception e) {
					// A read or parse failure stops the load and carries the name of the failing
					// file.
					throw new System.ApplicationException("Exception in: " + fileName, e);
				}

				// Only direct children of the root element are used; comments are skipped and
				// elements with other names are ignored.
				foreach (XmlNode typDef in xmlDoc.DocumentElement.ChildNodes) {
					if (typDef.GetType() != typeof(XmlComment))
						switch (typDef.Name) {
							case "Enum":
								enumList.Add(new EnumDefinition(typDef));
								break;
							case "TypeDefinition":
								typeDefList.Add(new TypeDefinition(typDef, this));
								break;
						}
				}
			}

			// The collected validation errors are reported once for all files, and the load still
			// goes on.
			if (ms_errorMessage.Length > 0)
				ErrorManager.HandleError(ms_errorMessage.ToString(), false);

			ObjectTypes = (TypeDefinition[])typeDefList.ToArray(typeof(TypeDefinition));
			Enums = (EnumDefinition[])enumList.ToArray(typeof(EnumDefinition));
			// Inherited fields are copied from the parent's current Fields. Types are visited in
			// order of inheritance depth, so a parent has merged its own ancestors before its
			// children copy from it.
			foreach (TypeDefinition typeDef in ObjectTypes.OrderBy(t => GetInheritanceDepth(t))) {
				// The parent's fields go first, followed by the type's own.
				if (typeDef.InheritsFrom != null) {
					TypeDefinition inherittedTypeDef = FindTypeDefinition(typeDef.InheritsFrom);
					// A parent name that matches no loaded type stops the load with an exception.
					if (inherittedTypeDef == null)
						throw new System.Exception("Object inherits from unknown type");

					var tempList = new ArrayList();
					tempList.AddRange(inherittedTypeDef.Fields);
					tempList.AddRange(typeDef.Fields);
					typeDef.Fields = (FieldDefinition[])tempList.ToArray(typeof(FieldDefinition));
				}
			}
			if (schemaReader != null)
				schemaReader.Close();
		}

		/// <summary>
		/// Counts the steps up the InheritsFrom chain, capped at the number of types so that a
		/// cycle still ends. For example, C inherits from B and B from A, where A inherits from
		/// nothing: C has depth 2. A parent that cannot be found ends the walk.
		/// </summary>
		private int GetInheritanceDepth(TypeDefinition typeDef) {
			int depth = 0;
			for (TypeDefinition t = typeDef; t != null && t.InheritsFrom != null && depth < ObjectTypes.Length;
			     t = FindTypeDefinition(t.InheritsFrom))
				depth++;
			return depth;
		}

		/// <summary>
		/// Failures are reported and not thrown, so the caller goes on with whatever local copy
		/// exists.
		/// </summary>
		private static void GetLatest(string path) {
			try {
				AssetManager.GetAssetManager().GetLatestForceErrors(path);
			} catch (System.Exception e) {
				ErrorManager.HandleError(e, false);
			}
		}

		/// <summary>
		/// Records the document, node kind, name and value, plus any attributes; MoveToElement
		/// returns the reader to the element after its attributes are walked.
		/// </summary>
		private static void settings_ValidationEventHandler(object sender, ValidationEventArgs e) {
			var xmlReader = sender as XmlReader;
			ms_errorMessage.AppendLine("Error in TypeDefinition ");
			ms_errorMessage.AppendLine(xmlReader.BaseURI);
			ms_errorMessage.AppendLine("NodeType  = " + xmlReader.NodeType);
			ms_errorMessage.AppendLine("NodeName  = " + xmlReader.Name);
			ms_errorMessage.AppendLine("NodeValue  = " + xmlReader.Value);
			if (xmlReader.NodeType.ToString() != "Attribute" && xmlReader.HasAttributes) {
				ms_errorMessage.AppendLine("Attributes:");
				while (xmlReader.MoveToNextAttribute()) {
					ms_errorMessage.AppendLine("   AttributeName = " + xmlReader.Name);
					ms_errorMessage.AppendLine("   AttributeValue = " + xmlReader.Value);
				}
				xmlReader.MoveToElement();
			}
			ms_errorMessage.AppendLine("-----------------------");
		}
	}

	/// <summary>
	/// Wraps a shared field definition with its own default value: a null or empty override falls
	/// back to the definition's default, and the other properties are read from the definition.
	/// </summary>
	public class FieldDefinitionInstance {
		private readonly string m_defaultValue;
		public FieldDefinitionInstance(FieldDefinition fieldDefinition, string defaultValue) {
			FieldDef = fieldDefinition;
			m_defaultValue = defaultValue;
		}

		public bool AllowOverrideControl { get { return FieldDef.AllowOverrideControl; } }
		public string AllowedType { get { return FieldDef.AllowedType; } }
		public string DefaultValue { get { return string.IsNullOrEmpty(m_defaultValue) ? FieldDef.DefaultValue : m_defaultValue; } }
		public string Description { get { return FieldDef.Description; } }
		public string DisplayGroup { get { return FieldDef.DisplayGroup; } }
		public FieldDefinition FieldDef { get; private set; }
		public bool Ignore { get { return FieldDef.Ignore; } }
		public string Name { get { return FieldDef.Name; } }
		public XmlNode Node { get { return FieldDef.Node; } }
		/// <summary>
		/// The setter writes through to the shared FieldDefinition, so every instance of that
		/// definition sees the change.
		/// </summary>
		public TypeDefinition TypeDefinition { get { return FieldDef.TypeDefinition; } set { FieldDef.TypeDefinition = value; } }
		public string TypeName { get { return FieldDef.TypeName; } }
		public string Units { get { return FieldDef.Units; } }
		public bool Visible { get { return FieldDef.Visible; } }

		/// <summary>
		/// Returns null when the definition is not composite; an empty override becomes null, so
		/// the definition's default applies.
		/// </summary>
		public CompositeFieldDefinitionInstance AsCompositeField() {
			return FieldDef is CompositeFieldDefinition ? new CompositeFieldDefinitionInstance(FieldDef as CompositeFieldDefinition, string.IsNullOrEmpty(m_defaultValue) ? null : m_defaultValue) : null;
		}

		public SimpleFieldDefinitionInstance AsSimpleField() {
			return FieldDef is SimpleFieldDefinition ? new SimpleFieldDefinitionInstance(FieldDef as SimpleFieldDefinition, string.IsNullOrEmpty(m_defaultValue) ? null : m_defaultValue) : null;
		}

		public override string ToString() {
			return Name;
		}
	}

	/// <summary>
	/// Gives typed access to a simple field's enum name, length and min/max range, on top of the
	/// shared instance properties.
	/// </summary>
	public class SimpleFieldDefinitionInstance:FieldDefinitionInstance {
		public SimpleFieldDefinitionInstance(SimpleFieldDefinition fieldDefinition, string defaultValue)
			: base(fieldDefinition, defaultValue) {
			SimpleFieldDef = fieldDefinition;
		}

		public string EnumName { get { return SimpleFieldDef.EnumName; } }
		public int Length { get { return SimpleFieldDef.Length; } }
		public float Max { get { return SimpleFieldDef.Max; } }
		public float Min { get { return SimpleFieldDef.Min; } }
		public SimpleFieldDefinition SimpleFieldDef { get; private set; }
	}

	/// <summary>
	/// Gives typed access to a composite field's nested fields and occurrence limit.
	/// </summary>
	public class CompositeFieldDefinitionInstance : FieldDefinitionInstance {
		public CompositeFieldDefinitionInstance(CompositeFieldDefinition fieldDefinition, string defaultValue)
			: base(fieldDefinition, defaultValue) {
			CompositeFieldDef = fieldDefinition;
		}

		public CompositeFieldDefinition CompositeFieldDef { get; private set; }
		public FieldDefinition[] Fields { get { return CompositeFieldDef.Fields; } }
		public int MaxOccurs { get { return CompositeFieldDef.MaxOccurs; } }
	}
}
