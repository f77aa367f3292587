using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.IO;
using System.Diagnostics;
using rage;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Types.Objects.Templates;
using Rave.Types.Objects.TypedObjects;
using Rave.Types.Validation;
using Rave.Types.Waves;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;

namespace Rave.Types.ObjectBanks.Objects
{
    /// <summary>
    /// ObjectBank class holds a collection of ObjectInstances and related
    /// functionality.  This class is not a singleton.  Each data folder will
    /// have some number (>= 0) of ObjectBanks.
    /// </summary>
    public class ObjectBank : XmlBank, IObjectBank
    {
        #region Fields

        /// <summary>
        /// Collect schema validation messages from ValidationEventHandler. Validate resets both
        /// before each schema pass and reads them afterwards, so they only hold the latest run.
        /// </summary>
        private string m_ErrorMessage;
        private uint m_ErrorCount;

        /// <summary>
        /// This bank does not own this table: it is the one shared through RaveInstance for this
        /// type and episode. A name registered by any bank of the same type and episode therefore
        /// counts as taken here too.
        /// </summary>
        private IDictionary<string, IObjectInstance> m_ObjectLookup;
        private IList<IObjectInstance> m_ObjectInstances;
        private ITypeDefinitions m_TypeDefinitions;
        private string m_Episode;

        #endregion

        #region Constructor

        public ObjectBank(string filePath, string episode, string type, ITypeDefinitions typeDefinitions)
            : base(filePath, type)
        {
            ObjectLookupId id = new ObjectLookupId(type, episode);
            ObjectLookup = RaveInstance.ObjectLookupTables[id];

            TypeDefinitions = typeDefinitions;
            ObjectInstances = new List<IObjectInstance>();

            Episode = episode.ToUpper();

            // One metadata file entry must match both episode and type, compared
            // case-insensitively. First throws InvalidOperationException when none matches, so
            // constructing a bank for an unconfigured type or episode fails here.
            MetadataFile = Configuration.MetadataFiles.First(x => string.Compare(x.Episode, this.Episode, true) == 0
                                                                  && string.Compare(x.Type, this.Type, true) == 0);
            this.LinkedMetadataFiles = RaveUtils.FindLinkedMetadataFiles(this.MetadataFile);
        }
        #endregion //Constructor

        #region Public Properties

        /// <summary>
        /// Key = object name.   Value = Parsed object data.  Used frequently for
        /// Find operations.  Mapped to ObjectStores.lookupId
        /// </summary>
        public IDictionary<string, IObjectInstance> ObjectLookup
        {
            get { return m_ObjectLookup; }
            private set { m_ObjectLookup = value; }
        }

        public IList<IObjectInstance> ObjectInstances
        {
            get { return m_ObjectInstances; }
            private set { m_ObjectInstances = value; }
        }

        public ITypeDefinitions TypeDefinitions
        {
            get { return m_TypeDefinitions; }
            private set { m_TypeDefinitions = value; }
        }

        public string Episode
        {
            get { return m_Episode; }
            private set { m_Episode = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Computes references for all objects in this object bank.  Called
        /// during initialization.
        /// </summary>
        public void ComputeReferences()
        {
            // This takes two passes. The first gathers every object whose type name has no
            // definition, skipping template instances, so all of them are reported in a single
            // error. For example, object X of type Foo and object Y of type Bar produce one
            // message listing "X (Foo)" and "Y (Bar)".
            List<string> objectsOfUnknownType = new List<string>();

            foreach (IObjectInstance obj in this.ObjectInstances)
            {
                string t = obj.TypeName;
                ITypeDefinitions d = obj.TypeDefinitions;
                ITypeDefinition td = d.FindTypeDefinition(t);
                if (td == null && !t.Equals("TemplateInstance"))
                {
                    objectsOfUnknownType.Add(obj.Name + " (" + t + ")");
                }
            }

            if (objectsOfUnknownType.Any())
            {
                ErrorManager.HandleError(Name + " bank has invalid object reference(s):" + Environment.NewLine + Environment.NewLine +
                    string.Join(Environment.NewLine, objectsOfUnknownType.ToArray()));
            }

            // Type errors are suppressed here because unknown types were already reported together
            // above.
            foreach (IObjectInstance obj in this.ObjectInstances)
            {
                obj.ComputeReferences(/*suppressTypeErrors:*/ true);
            }
        }

        /// <summary>
        /// Validates all objects in this object bank according to the
        /// defined structure of the object.
        /// </summary>
        /// <returns>True if all objects are valid, false on the first error.</returns>
        public bool Validate()
        {
            if (IsAutoGenerated)
            {
                return false;
            }

            StringBuilder sb = new StringBuilder();

            StringBuilder obj_errors;
            StringBuilder obj_warnings;
            // Rule-based validation runs first. If it fails, its errors and warnings are shown and
            // the schema pass is skipped. On success, any warnings stay in sb and are shown with
            // the schema result.
            if (!this.ValidateObjects(out obj_errors, out obj_warnings))
            {
                sb.Append(obj_errors);
                sb.Append(obj_warnings);
                ShowValidationFailure(sb);
                return false;
            }
            sb.Append(obj_errors);
            sb.Append(obj_warnings);

            // create new schema based on original types
            var loadPath = Path.GetTempPath() + "schema.xsd";
            // Both files are in the temp folder under fixed names, so each run overwrites the
            // previous run's output.
            var savePath = Path.GetTempPath() + "temp.xml";

            this.m_ErrorMessage = string.Empty;
            this.m_ErrorCount = 0;

            XmlDocument doc = new XmlDocument();
            XmlElement objectsRoot = doc.CreateElement("Objects");
            doc.AppendChild(objectsRoot);
            // Builds a copy of the bank's document in which repeated composite fields are grouped
            // under wrapper elements (see ParseFields). ParseFields also removes children that
            // have no field definition from the bank's own document, so the save below writes the
            // bank without them.
            ParseXml(objectsRoot, this.Document.DocumentElement);

            // save out sorted instances
            if (!Save(false))
            {
                // A failed save throws rather than returning false, because this call sits outside
                // the try block that turns exceptions into a validation message.
                throw new Exception("Failed to save bank: " + this.FilePath);
            }

            // The restructured copy, not the bank file, is what gets checked against the schema.
            XmlTextWriter writer = new XmlTextWriter(savePath, null);
            writer.Formatting = Formatting.Indented;
            doc.WriteTo(writer);
            writer.Flush();
            writer.Close();

            string XsdSourcePath;

            // A single type definition file is fed to the transform directly. With several files,
            // the children of each file's root are merged in FilePaths order under one
            // TypeDefinitions root and written to the temp folder.
            if (this.TypeDefinitions.FilePaths.Length == 1)
            {
                XsdSourcePath = this.TypeDefinitions.FilePaths[0];
            }
            else
            {
                XmlDocument combinedSchema = new XmlDocument();
                XmlNode root = combinedSchema.CreateElement("TypeDefinitions");
                combinedSchema.AppendChild(root);

                foreach (string path in this.TypeDefinitions.FilePaths)
                {
                    XmlDocument importdoc = new XmlDocument();
                    importdoc.Load(path);

                    foreach (XmlNode node in importdoc.DocumentElement.ChildNodes)
                    {
                        root.AppendChild(combinedSchema.ImportNode(node, true));
                    }
                }

                XsdSourcePath = Path.Combine(Path.GetTempPath(), "TypeDefinitions.xml");
                XmlTextWriter xsdWriter = new XmlTextWriter(XsdSourcePath, null);
                xsdWriter.Formatting = Formatting.Indented;
                combinedSchema.WriteContentTo(xsdWriter);
                xsdWriter.Flush();
                xsdWriter.Close();
            }

            // build the schema based on type definitions xml
            try
            {
                XslCompiledTransform xslt = new XslCompiledTransform();
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                // The XSLT is an embedded resource of this assembly. It turns the type definitions
                // into the XSD written to loadPath.
                Stream resStream = currentAssembly.GetManifestResourceStream("Rave.Types.Validation.xslt");
                XmlTextReader xsltReader = new XmlTextReader(resStream);

                xslt.Load(xsltReader);
                xslt.Transform(XsdSourcePath, loadPath);
                xsltReader.Close();

                // run schema validation
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                XmlTextReader reader = new XmlTextReader(loadPath);
                schemaSet.Add(null, reader);

                XmlReaderSettings settings = new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema,
                    Schemas = schemaSet,
                };

                settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);
                XmlTextReader realReader = new XmlTextReader(savePath);
                XmlReader r = XmlReader.Create(realReader, settings);

                // Reading to the end is what drives validation. Each schema violation raises
                // ValidationEventHandler instead of throwing, so all violations are collected in
                // one pass.
                while (r.Read())
                {
                }

                r.Close();
                realReader.Close();
                reader.Close();
                settings.ValidationEventHandler -= new ValidationEventHandler(ValidationEventHandler);

                // Any recorded schema error fails validation. The success branch still calls
                // ShowValidationFailure so that earlier rule-based warnings reach the user; it
                // shows nothing if sb is empty.
                if (0 != this.m_ErrorCount)
                {
                    sb.AppendLine(this.m_ErrorMessage);
                    ShowValidationFailure(sb);
                    return false;
                }
                else
                {
                    ShowValidationFailure(sb);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from loading the XSLT, running the transform or reading the files are
                // added to the shown message and give a false result.
                sb.AppendLine(ex.Message);
                ShowValidationFailure(sb);
                return false;
            }
        }

        private static void ShowValidationFailure(StringBuilder message)
        {
            // Empty messages are not shown. Longer ones are cut: a 6,000-character message shows
            // its first 5,000 characters followed by "... (trimmed)".
            if (message.Length > 0)
            {
                string msg = message.ToString();

                if (msg.Length > 5000)
                {
                    msg = msg.Substring(0, 5000) + "... (trimmed)";
                }

                ErrorManager.HandleInfo(msg);
            }
        }

        /// <summary>
        /// Finds an object given its name.
        /// </summary>
        /// <param name="name">Object name</param>
        /// <returns>ObjectInstance reference, or null if it doesn't exist</returns>
        public IObjectInstance FindObjectInstance(string name)
        {
            // A linear, case-sensitive scan of this bank only. Unlike ObjectLookup, it never finds
            // objects held by other banks of the same type and episode. If names repeat, the first
            // match wins.
            return ObjectInstances.FirstOrDefault(obj => obj.Name.Equals(name));
        }

        /// <summary>
        /// Removes an object from the bank and from the in-mem XML document
        /// </summary>
        /// <param name="objectInstance">The object to delete</param>
        /// <returns>true on success</returns>
        public bool DeleteObjectInstance(IObjectInstance objectInstance)
        {
            if (IsAutoGenerated)
            {
                return false;
            }

            // Matches top-level elements by their name attribute against the instance name. The
            // instance list is changed only after the node is found, so a missing node leaves both
            // the document and the list untouched.
            XmlNode nd = Document.DocumentElement.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["name"].Value == objectInstance.Name);

            if (null == nd)
            {
                ErrorManager.HandleInfo("Tried to delete node that wasn't in bank");
                return false;
            }

            //remove the node from the document
            Document.DocumentElement.RemoveChild(nd);
            // Marks the bank as changed so the removal is written on the next save.
            MarkAsDirty();

            //remove it from my object instance list
            ObjectInstances.Remove(objectInstance);

            return true;
        }


        /// <summary>
        /// Removes cross references from external objects pointing into this
        /// object bank.
        /// </summary>
        public bool RemoveReferences()
        {
            // Each instance still registered in the shared lookup has its populated wave
            // references removed from WaveManager.WaveRefs, and its name is freed in the lookup.
            // Every instance, registered or not, is then detached from the objects it references,
            // loses its bank delegate and has its node invalidated. The method always returns
            // true.
            foreach (IObjectInstance objInstance in ObjectInstances)
            {
                if (this.ObjectLookup.ContainsKey(objInstance.Name))
                {
                    foreach (XmlNode node in objInstance.Node.ChildNodes)
                    {
                        if (RaveUtils.IsPopulatedWaveReference(node))
                        {
                            // The key is the second child's text, a backslash, then the first
                            // child's text. For example, children "A" then "B" give "B\A".
                            string waveRefKey = node.ChildNodes[1].InnerText + "\\" +
                                                          node.ChildNodes[0].InnerText;

                            if (WaveManager.WaveRefs.ContainsKey(waveRefKey))
                            {
                                List<IObjectInstance> refs = WaveManager.WaveRefs[waveRefKey];
                                // Removes by name, so every entry carrying this object's name is
                                // dropped from that wave's list.
                                refs.RemoveAll(x => x.Name == objInstance.Name);
                            }
                        }
                    }

                    this.ObjectLookup.Remove(objInstance.Name);
                }

                foreach (ObjectRef refObj in objInstance.References)
                {
                    if (null != refObj.ObjectInstance)
                    {
                        refObj.ObjectInstance.RemoveReferencer(objInstance);
                    }
                }

                // remove delegate that keeps bank status in sync
                objInstance.RemoveBankDelegate();

                objInstance.InvalidateNode();
            }
            return true;
        }


        /// <summary>
        /// Checks out the XML file from Perforce.
        /// </summary>
        /// <param name="changeListNumber">Changelist number to check out with, or NULL for default</param>
        /// <param name="isLocal">is this a local checkout?</param>
        /// <returns>true for success</returns>
        public override bool Checkout(string changeListNumber, bool isLocal)
        {
            return IsAutoGenerated == true ? false : base.Checkout(changeListNumber, isLocal);
        }

        /// <summary>
        /// Deletes the XML file from Perforce.
        /// </summary>
        /// <returns>true for success</returns>
        public override bool Delete(bool deleteAsset)
        {
            if (IsAutoGenerated)
            {
                return false;
            }

            if (!base.Delete(deleteAsset))
            {
                return false;
            }

            // The file is deleted through the base class first, and a failure there leaves all
            // instances in place. The loop iterates a copy, so it does not depend on
            // ObjectInstances staying unchanged while each instance is deleted. The list is then
            // cleared and listeners are told the bank is gone.
            ArrayList deletedObjects = new ArrayList(ObjectInstances.ToList());
            foreach (IObjectInstance instance in deletedObjects)
            {
                instance.Delete();
            }

            ObjectInstances.Clear();

            this.RaiseBankDeleted(this);

            return true;
        }

        /// <summary>
        /// Gets the latest revision of the XML file from Perforce.
        /// </summary>
        /// <returns>true for success</returns>
        public override bool GetLatest()
        {
            return IsAutoGenerated == true ? true : base.GetLatest();
        }

        /// <summary>
        /// Checks the checked-out status of the XML file in Perforce.
        /// </summary>
        /// <returns>FileStatus structure, or null on error.</returns>
        public override Solvitra.AssetManager.Infrastructure.Data.FileStatus GetLockedStatus()
        {
            return IsAutoGenerated == true ? null : base.GetLockedStatus();
        }

        /// <summary>
        /// Initializes the memory representation of the in-mem XML document.   Sets
        /// the document to the XML file currently on disk (but doesnt read it out).
        /// Finally commits ObjectNode structures for each object found in the XML.
        /// </summary>
        /// <returns>true on success</returns>
        public override bool Load()
        {
            // Load starts from a fresh document and instance list, but it does not clear the
            // shared ObjectLookup. Before reloading, callers must first remove this bank's names,
            // as Reload does through RemoveReferences; otherwise every object would be reported as
            // a duplicate.
            this.Document = new XmlDocument();
            ObjectInstances = new List<IObjectInstance>();

            if (IsAutoGenerated)
            {
                IsCheckedOut = true;
                IsLocalCheckout = false;
            }
            else                                // check perforce if its a checkout or not
            {
                if (RaveInstance.AssetManager.IsCheckedOut(FilePath))
                {
                    Solvitra.AssetManager.Infrastructure.Data.FileStatus status = GetLockedStatus();

                    // A file that is checked out but not locked by the current user is treated as
                    // a local checkout. It is only a full checkout when locked by the current
                    // user. A failed lookup (already reported) counts as not locked by me.
                    IsLocalCheckout = status == null || !status.IsLockedByMe;
                    // A status that is locked by the current user but not marked as locked sets
                    // neither flag, so the asset search and checked-out registration below are
                    // skipped.
                    IsCheckedOut = status != null && status.IsLocked && status.IsLockedByMe;

                    this.Asset = null;
                    if (IsCheckedOut || IsLocalCheckout)
                    {
                        // Takes the asset from the first change list that contains this file. If
                        // none does, Asset stays null while the bank still counts as checked out.
                        foreach (Solvitra.AssetManager.Interfaces.IChangeList cl in RaveInstance.AssetManager.ChangeLists.Values)
                        {
                            Asset = cl.GetAsset(FilePath);

                            if (Asset != null)
                            {
                                break;
                            }
                        }

                        // add to checked out list if it isnt already on the list
                        if (!RaveInstance.CheckedOutBanks.Contains(this))
                        {
                            // The bank is registered only once, so repeated loads do not duplicate
                            // it in the checked-out list.
                            RaveInstance.CheckedOutBanks.Add(this);
                        }
                    }
                }
                else     // read only
                {
                    IsCheckedOut = false;
                    IsLocalCheckout = false;
                }
            }
            bool success = false;
            try
            {
                ObjectLookupId id = new ObjectLookupId(this.Type, this.Episode);
                Document.Load(FilePath);
                XmlElement root = Document.DocumentElement;

                // Any exception in this block is reported, including a root that is not Objects or
                // a file that fails to parse. It leaves success false and IsDirty unchanged, and
                // instances created before the failure stay registered.
                if (!root.Name.Equals("Objects"))
                    throw new Exception("Error: Malformed object store XML - " + FilePath);

                // Extract each individual object instance
                for (int i = 0; i < root.ChildNodes.Count; ++i)
                {
                    XmlNode child = root.ChildNodes[i];
                    IObjectInstance objectInstance = null;

                    if (child.Name == "TemplateInstance")
                    {
                        // Template instance objects require a specific template class to construct
                        string templateName = child.Attributes["template"].Value;
                        // A template instance whose template is missing from this type's template
                        // table is reported and skipped. It stays in the XML but is not added to
                        // the bank's lists.
                        if (!Template.TemplateLookupTables[this.Type].ContainsKey(templateName))
                        {
                            StringBuilder msg = new StringBuilder();
                            msg.Append("Project no longer contains template ");
                            msg.Append(templateName);
                            msg.Append(". \r\nTemplate instance ");
                            msg.Append(child.Attributes["name"].Value);
                            msg.Append(" in bank ");
                            msg.Append(this.Name);
                            msg.Append(" will not be created");

                            ErrorManager.HandleError(msg.ToString());
                            continue;
                        }

                        objectInstance = new TemplateInstance
                            (
                                Template.TemplateLookupTables[this.Type][child.Attributes["template"].Value],
                                child, this, Type, Episode, RaveInstance.ObjectLookupTables[id], TypeDefinitions
                            );
                    }
                    else
                    {
                        objectInstance = new TypedObjectInstance
                            (
                                child, this, Type, Episode, RaveInstance.ObjectLookupTables[id], TypeDefinitions
                            );
                    }

                    // Included for completeness; Getting a NULL return should never happen
                    if (null == objectInstance)
                    {
                        continue;
                    }


                    // Add object to ObjectLookup and ObjectInstances
                    if (ObjectLookup.ContainsKey(objectInstance.Name))
                    {
                        // Names must be unique across the shared lookup. A duplicate, whether from
                        // this bank or another bank of the same type and episode, is reported and
                        // left out of both collections, so the object loaded first keeps the name.
                        IObjectInstance oldObj = ObjectLookup[objectInstance.Name];

                        ErrorManager.HandleError(
                            "Trying to load " + Name + "/" + objectInstance.Name +
                            "\r\nThis object name already exists in :" +
                            oldObj.Bank.Name + "/" + oldObj.Name);
                    }
                    else
                    {
                        ObjectLookup.Add(objectInstance.Name, objectInstance);
                        ObjectInstances.Add(objectInstance);
                    }
                }

                success = true;
                // A successful load matches the file on disk, so the bank starts out clean.
                IsDirty = false;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                ErrorManager.HandleError(e);
            }

            return success;
        }


        /// <summary>
        /// Reloads the object bank from disk.
        /// </summary>
        /// <returns>true for success</returns>
        public override bool Reload()
        {
            // Snapshot of the old instances, taken before RemoveReferences and Load replace them.
            // It is needed afterwards to find the outside objects that still point at them.
            List<IObjectInstance> objectInstances = new List<IObjectInstance>(ObjectInstances);

            RemoveReferences();

            // If loading fails, the old instances are already detached and unregistered, and
            // nothing is restored.
            if (!Load())
            {
                return false;
            }

            ComputeReferences();

            // Each old instance's referencers detach from it, are gathered in a copy, and then
            // recompute their references with type errors shown, after the new instances have been
            // loaded and registered.
            foreach (IObjectInstance objInstance in objectInstances)
            {
                List<IReferencable> referencerCopy = new List<IReferencable>();
                foreach (IReferencable referencer in objInstance.Referencers)
                {
                    referencer.RemoveReferencer(objInstance);
                    referencerCopy.Add(referencer);
                }

                foreach (IReferencable referencing in referencerCopy)
                {
                    referencing.ComputeReferences(/*suppressTypeErrors:*/ false);

                    IObjectInstance objInst = referencing as IObjectInstance;
                    if (objInst != null)
                    {
                        // Referencing objects are reported as modified unless this bank's name
                        // contains "Categories". The bank's own new instances are reported below
                        // in every case.
                        if(!this.Name.Contains("Categories"))
                        {
                            ObjectInstance.ReportModifiedObject(objInst);
                        }
                        
                    }
                }
            }

            foreach (IObjectInstance objInstance in this.ObjectInstances)
            {
                ObjectInstance.ReportModifiedObject(objInstance);
            }
            // After all instances are reported, listeners are told once that the bank's status
            // changed.
            this.RaiseBankStatusChanged();

            return true;
        }

        /// <summary>
        /// Saves the object bank.
        /// </summary>
        /// <param name="localSave"></param>
        /// <returns>true for success</returns>
        public override bool Save(bool localSave = false)
        {
            return IsAutoGenerated == true ? false : base.Save(this.IsLocalCheckout);
        }

        /// <summary>
        /// Performs edit actions in P4 for this object bank, after being saved to disk.
        /// </summary>
        /// <returns>true for success</returns>
        public override bool TryToCheckout()
        {
            return IsAutoGenerated == true ? false : base.TryToCheckout();
        }

        #endregion

        #region Private Methods

        private bool ValidateObjects(out StringBuilder errors, out StringBuilder warnings)
        {
            // Both builders are produced even on success, and Validate appends them in either
            // case.
            return ValidatorManager.Instance.ValidateObjectBank(this, out errors, out warnings);
        }

        private void ParseXml(XmlElement root, XmlElement xmlElement)
        {
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                // Each top-level object is imported shallowly, so only the element and its
                // attributes are copied. Its children are added by ParseFields only when the
                // element name matches a type definition; otherwise the copy stays empty.
                XmlNode xn = root.OwnerDocument.ImportNode(node, false);
                root.AppendChild(xn);

                ITypeDefinition td = TypeDefinitions.FindTypeDefinition(node.Name);
                if (td != null)
                {
                    ParseFields(xn, node, td.Fields);
                }
            }
        }

        private void ParseFields(XmlNode parentNew, XmlNode parentOriginal, IEnumerable<IFieldDefinition> fields)
        {
            // Walks the original children against the field definitions. Simple fields are copied
            // deeply in place, and a composite field allowed only once is copied shallowly in
            // place and filled recursively. Repeatable composites are collected by name and
            // appended after all other children, under a new wrapper element named after the
            // field. For example, children A, R, B, R, where R repeats, become A, B, R(R, R).
            Dictionary<string, List<XmlNode>> repeatables = new Dictionary<string, List<XmlNode>>();
            List<XmlNode> unknown = new List<XmlNode>();

            foreach (XmlNode node in parentOriginal.ChildNodes)
            {
                IFieldDefinition fd = fields.FirstOrDefault(f => f.Name == node.Name);

                if (fd != null)
                {
                    ICompositeFieldDefinition cfd = fd as ICompositeFieldDefinition;
                    if (cfd != null)
                    {
                        XmlNode cn = parentNew.OwnerDocument.ImportNode(node, false);
                        if (cfd.MaxOccurs == 1)
                        {
                            parentNew.AppendChild(cn);
                        }
                        else
                        {
                            if (!repeatables.ContainsKey(node.Name))
                            {
                                repeatables.Add(node.Name, new List<XmlNode>());
                            }

                            repeatables[node.Name].Add(cn);
                        }

                        ParseFields(cn, node, cfd.Fields);
                    }
                    else
                    {
                        parentNew.AppendChild(parentNew.OwnerDocument.ImportNode(node, true));
                    }
                }
                else
                {
                    unknown.Add(node);
                }
            }

            foreach (KeyValuePair<string, List<XmlNode>> kvp in repeatables)
            {
                XmlElement xe = parentNew.OwnerDocument.CreateElement(kvp.Key);
                foreach (XmlNode n in kvp.Value)
                {
                    xe.AppendChild(n);
                }

                parentNew.AppendChild(xe);
            }

            foreach (XmlNode n in unknown)
            {
                // Removal happens after the loop, because removing children while enumerating
                // ChildNodes would disturb the enumeration. This changes the bank's own document,
                // not just the copy.
                parentOriginal.RemoveChild(n);
            }
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            // Each message is followed by CRLF. The count lets Validate decide on failure without
            // parsing the text.
            this.m_ErrorMessage = this.m_ErrorMessage + args.Message + "\r\n";
            this.m_ErrorCount++;
        }
        #endregion //Private Methods
    }
}
