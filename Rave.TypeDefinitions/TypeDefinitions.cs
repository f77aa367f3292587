/*
 * Loads type and enum definitions from a set of XML files, optionally validating each against a
 * schema, and then serves name lookups over them. The constructor resolves the schema path to a
 * local path and calls Load. Load syncs each file through the asset manager, parses the root's
 * TypeDefinition and Enum children into arrays, and reports collected validation errors in one
 * call. Each type that inherits from another then gets its parent's fields placed before its own,
 * with parents merged first. Validation messages go into a static buffer that every instance
 * shares and that each Load clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

using Rave.TypeDefinitions.Infrastructure.EnumEntry;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Instance;

namespace Rave.TypeDefinitions
{
    public class TypeDefinitions : ITypeDefinitions
    {
        /// <summary>
        /// Static because the static validation handler appends to it, whichever instance is
        /// loading.
        /// </summary>
        static readonly StringBuilder ms_errorMessage = new StringBuilder();
        private readonly string m_schemaPath;

        public TypeDefinitions(string[] filePaths, string schemaPath)
        {
            // A null or empty schemaPath leaves this null, so Load skips schema validation and
            // only parses the files.
            m_schemaPath = string.IsNullOrEmpty(schemaPath) ? null : RaveInstance.AssetManager.GetLocalPath(schemaPath);
            Load(filePaths);
        }

        public EnumDefinition[] Enums { get; private set; }
        public string[] FilePaths { get; private set; }

        public ITypeDefinition[] ObjectTypes { get; private set; }
        public string SchemaPath
        {
            get
            {
                return m_schemaPath;
            }
        }

        /// <summary>
        /// This is a linear, case-sensitive search that returns null when nothing matches; with
        /// duplicate names the first one loaded wins.
        /// </summary>
        public EnumDefinition FindEnumDefinition(string enumName)
        {
            return Enums.FirstOrDefault(ed => ed.Name == enumName);
        }

        public ITypeDefinition FindTypeDefinition(string typeName)
        {
            return ObjectTypes.FirstOrDefault(t => t.Name == typeName);
        }

        /// <summary>
        /// Returns the non-abstract descendants of the field's AllowedType, sorted by name. An
        /// empty AllowedType or an unknown type name gives an empty list. The lookup goes through
        /// the definitions that own the field's type, not necessarily this instance.
        /// </summary>
        public List<ITypeDefinition> GetAllowedTypes(IFieldDefinition fieldDef)
        {
            if (!string.IsNullOrEmpty(fieldDef.AllowedType))
            {
                ITypeDefinitions typeDefinitions = fieldDef.TypeDefinition.TypeDefinitions;
                ITypeDefinition fieldType = typeDefinitions.FindTypeDefinition(fieldDef.AllowedType);
                if (fieldType != null)
                {
                    List<ITypeDefinition> allowedTypes = fieldType.GetDescendantTypes().Where(descendantType => descendantType.IsAbstract == false).ToList();
                    if (allowedTypes.Count > 0)
                    {
                        allowedTypes.Sort(delegate(ITypeDefinition x, ITypeDefinition y)
                        {
                            return String.Compare(x.Name, y.Name);
                        });
                    }
                    return allowedTypes;
                }
            }
            return new List<ITypeDefinition>();
        }

        public void Load(string[] filePaths)
        {
            // Drops messages left over from an earlier load so only this load's errors are
            // reported.
            ms_errorMessage.Remove(0, ms_errorMessage.Length);

            FilePaths = filePaths;
            ArrayList objList = new ArrayList();
            ArrayList enumList = new ArrayList();

            // build up the Validation setting
            XmlSchemaSet schemas = new XmlSchemaSet();
            XmlTextReader schemaReader = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            // Without a schema the settings keep their default, non-validating type.
            if (!String.IsNullOrEmpty(SchemaPath))
            {
                GetLatest(SchemaPath);
                schemaReader = new XmlTextReader(SchemaPath);
                // A null resolver stops the reader from fetching external resources referenced by
                // the schema.
                schemaReader.XmlResolver = null;
                schemas.Add(null, schemaReader);

                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemas;
            }

            foreach (string filePath in filePaths)
            {
                GetLatest(filePath);
                XmlDocument doc = new XmlDocument();
                try
                {
                    // Because a handler is attached, schema violations are collected instead of
                    // thrown. The handler is detached after this file is read.
                    settings.ValidationEventHandler += settings_ValidationEventHandler;
                    XmlTextReader textReader = new XmlTextReader(filePath);
                    textReader.XmlResolver = null;
                    XmlReader validator = XmlReader.Create(textReader, settings);
                    doc.Load(validator);
                    validator.Close();
                    textReader.Close();
                    settings.ValidationEventHandler -= settings_ValidationEventHandler;

                }
                catch (Exception ex)
                {
                    // Any read or parse failure aborts the whole load, with the failing file's
                    // path in the message.
                    throw new ApplicationException(String.Format("Exception in: {0}", filePath), ex);
                }

                // Only direct children of the root element are read. Element names other than
                // TypeDefinition and Enum are ignored.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.GetType() == typeof(XmlComment))
                    {
                        continue;
                    }

                    switch (node.Name)
                    {
                        case "TypeDefinition":
                            objList.Add(new TypeDefinition(node, this));
                            break;

                        case "Enum":
                            enumList.Add(new EnumDefinition(node));
                            break;
                    }
                }
            }

            // Errors from every file are reported together before the arrays are built.
            if (ms_errorMessage.Length > 0)
            {
                ErrorManager.HandleError(ms_errorMessage.ToString(), false);
            }

            ObjectTypes = (ITypeDefinition[])objList.ToArray(typeof(ITypeDefinition));
            Enums = (EnumDefinition[])enumList.ToArray(typeof(EnumDefinition));

            // if the object inherits from another object, add the fields from that object
            HashSet<ITypeDefinition> merged = new HashSet<ITypeDefinition>();
            // The shared set ensures each type is merged once, even when it was already reached as
            // another type's parent.
            foreach (ITypeDefinition objType in ObjectTypes)
            {
                MergeInheritedFields(objType, merged);
            }

            if (schemaReader != null)
            {
                schemaReader.Close();
            }
        }

        /// <summary>
        /// For example, if C inherits from B and B inherits from A, with own fields a, b and c,
        /// then merging C first recurses to B. A has no parent and stays unchanged. B becomes [a,
        /// b] and C becomes [a, b, c], and the later visit to B is skipped. Adding to the set
        /// before recursing also ends recursion on cyclic inheritance.
        /// </summary>
        private void MergeInheritedFields(ITypeDefinition objType, HashSet<ITypeDefinition> merged)
        {
            if (objType.InheritsFrom != null && merged.Add(objType))
            {
                ITypeDefinition parentType = FindTypeDefinition(objType.InheritsFrom);
                if (parentType == null)
                {
                    // This exception escapes Load after ObjectTypes and Enums have already been
                    // replaced.
                    throw new Exception("Object inherits from unknown type");
                }

                // the parent gets its inherited fields first
                MergeInheritedFields(parentType, merged);

                // the child object should get the fields of the parent object
                ArrayList fields = new ArrayList();
                fields.AddRange(parentType.Fields);
                fields.AddRange(objType.Fields);
                objType.Fields = (IFieldDefinition[])fields.ToArray(typeof(IFieldDefinition));
            }
        }

        /// <summary>
        /// A failed sync is reported but not thrown, so loading goes on and reads the file as it is
        /// on disk.
        /// </summary>
        private static void GetLatest(string path)
        {
            try
            {
                RaveInstance.AssetManager.GetLatestForceErrors(path);
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
            }
        }

        /// <summary>
        /// Records the reader's base URI and current node, and for non-attribute nodes its
        /// attributes, so one report can locate each violation.
        /// </summary>
        static void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            var validator = sender as XmlReader;

            ms_errorMessage.AppendLine("Error in TypeDefinition ");
            ms_errorMessage.AppendLine(validator.BaseURI);
            ms_errorMessage.AppendLine("NodeType  = " + validator.NodeType);
            ms_errorMessage.AppendLine("NodeName  = " + validator.Name);
            ms_errorMessage.AppendLine("NodeValue  = " + validator.Value);

            if (validator.NodeType.ToString() != XmlNodeType.Attribute.ToString() && validator.HasAttributes)
            {
                ms_errorMessage.AppendLine("Attributes:");

                while (validator.MoveToNextAttribute())
                {
                    ms_errorMessage.AppendLine("   AttributeName = " + validator.Name);
                    ms_errorMessage.AppendLine("   AttributeValue = " + validator.Value);
                }
                // Returns the reader from its attributes to the element, so the load in progress
                // resumes from the same node.
                validator.MoveToElement();
            }

            ms_errorMessage.AppendLine("-----------------------");
        }
    }
}
