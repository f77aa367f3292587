using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Rave.Types.Objects;
using Rave.Types.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Data;
using rage.ToolLib;
using rage.Compiler;
using rage.Templates;
using Rave.Instance;

namespace Rave.Types.ObjectBanks.Templates
{
    /// <summary>
    /// The bank of templates in memory that maintains a collection
    /// of templates and is the in-memory model
    /// of a Audio object bank xml file.
    /// </summary>
    public class TemplateBank : XmlBank, ITemplateBank
    {
        private readonly IMetaDataCompiler compiler;

        #region Properties

        public ITypeDefinitions TypeDefinitions { get; private set; }

        /// <summary>
        /// The list of Templates.
        /// </summary>
        public IList<ITemplate> Templates { get; private set; }

        #endregion

        #region Constructor

        public TemplateBank(string filePath, string type, ITypeDefinitions typeDefinitions, IMetaDataCompiler compiler)
            : base(filePath, type)
        {
            this.TypeDefinitions = typeDefinitions;
            this.compiler = compiler;
            Document = new XmlDocument();
            Templates = new List<ITemplate>();

            if (!Template.TemplateLookupTables.ContainsKey(type))
            {
                Template.TemplateLookupTables.Add(type, new Dictionary<string, ITemplate>());
            }
        }

        #endregion

        #region Methods

        #region Template methods

        /// <summary>
        /// Adds the template to the collection of templates in this bank.
        /// </summary>
        /// <param name="template">
        /// The template to add.
        /// </param>
        public void AddTemplate(ITemplate template)
        {
            if (!Templates.Contains(template))
            {
                Templates.Add(template);
            }
        }

        /// <summary>
        /// Removes the template from the collection of templates in this bank.
        /// </summary>
        /// <param name="template">
        /// The template to remove.
        /// </param>
        /// <returns>
        /// True if the template is successfully removed from the collection of templates in this bank
        /// otherwise false if the template can't be found.
        /// </returns>
        public bool RemoveTemplate(ITemplate template)
        {
            if (Templates.Remove(template) == true)
            {
                MarkAsDirty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the first Template in the bank who's Name matches <paramref name="name"/>.
        /// </summary>
        /// <param name="name">
        /// The name to match.
        /// </param>
        /// <returns>
        /// Returns the first Template who's Name matches the supplied <paramref name="name"/>, otherwise null.
        /// </returns>
        public ITemplate FindTemplate(string name)
        {
            return Templates.FirstOrDefault(template => template.Name == name);
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// Computes the list of references for all the objects in this bank
        /// </summary>
        public void ComputeReferences()
        {
            foreach (ITemplate template in Templates)
            {
                template.ComputeReferences(false);
            }
        }

        /// <summary>
        /// Validates this bank.
        /// </summary>
        /// <returns>True if there are no validation errors, false if there are</returns>
        public bool Validate()
        {
            var errors = new StringBuilder();

            // Load resource file to determine validation for new files
            XslCompiledTransform xslt = new XslCompiledTransform();
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            string resourceName = "Rave.Types.TemplateValidation.xslt";
            XmlTextReader xmlReader = new XmlTextReader(thisAssembly.GetManifestResourceStream(resourceName));

            xslt.Load(xmlReader);

            MemoryStream ms = new MemoryStream();
            xslt.Transform(Document, null, ms);

            // The transform output starts with a byte order mark, so reading begins at offset 1 to
            // keep it out of the text; if the output encoding changes to one without a mark, this
            // would drop the first real character.
            ms.Position = 1;  // skip initial byte order mark
            var sr = new StreamReader(ms);

            string vresult = sr.ReadToEnd();
            // Any occurrence of "Error" in the transform output counts as a failure, and only the
            // text from its first occurrence onward is shown.
            if (vresult.Contains("Error"))
            {
                errors.Append(vresult.Substring(vresult.IndexOf("Error")));
                ShowValidationFailure(errors.ToString());
                return false;
            }

            // A fresh manager per validation keeps templates loaded in earlier runs out of this
            // check.
            var templateMgr = this.compiler.CreateTemplateManager();

            // process the entire file first, this will add any templates it directly references
            // (ie subtemplates)
            templateMgr.Load(Document.ToXDoc());

            // generate template map for each Template object
            var objectMaps = new Dictionary<string, XmlDocument>();

            // Import/clone the proxy nodes into new docs so that merge templates won't merge into the file.
            foreach (ITemplate template in Templates)
            {
                // Each proxy node is imported into its own throwaway document so that template
                // processing merges into the copy and the loaded file stays unchanged.
                foreach (var proxyObj in template.ProxyObjects)
                {
                    XmlDocument objectMap = new XmlDocument();
                    objectMap.AppendChild(objectMap.CreateElement("Objects"));
                    XmlNode currObject = objectMap.ImportNode(proxyObj.Node, true);
                    objectMap.DocumentElement.AppendChild(currObject);

                    XDocument doc = objectMap.ToXDoc();
                    templateMgr.Process(doc);
                    objectMap = doc.ToXmlDoc();

                    // note no catches, if it fails it throws an exception which will be repored by the app
                    objectMaps.Add(proxyObj.Name, objectMap);
                }
            }

            List<string> validationMsg = new List<string>();

            foreach (var currDoc in objectMaps)
            {
                List<string> names = new List<string>();

                foreach (XmlNode node in currDoc.Value.DocumentElement.ChildNodes)
                {
                    // Every child node of the processed map must carry a name attribute; a node
                    // without one throws here.
                    var name = node.Attributes["name"].Value;
                    if (names.Contains(name))
                    {
                        validationMsg.Add("Error: name collision: " + name);
                        // A name repeated inside one generated map is reported once per repeat and
                        // is not also checked against the loaded objects.
                        continue;
                    }

                    names.Add(name);

                    // A generated name clashes when any lookup table of this bank's type already
                    // holds it, except when it equals the proxy object's own name. One message is
                    // added per matching table, so a name found in two tables is reported twice.
                    validationMsg.AddRange(RaveInstance.ObjectLookupTables
                        .Where(kvp => kvp.Key.Type == this.Type && kvp.Value.ContainsKey(name) && name != currDoc.Key)
                        .Select(kvp => "Error: name collision: " + name));
                }
            }

            if (validationMsg.Any())
            {
                ShowValidationFailure(string.Join("\n", validationMsg));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Displays validation failures to the user as a popup window.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed.
        /// </param>
        private static void ShowValidationFailure(string message)
        {
            // An empty message shows nothing, so callers may pass an unfiltered error string.
            if (message.Length > 0)
            {
                ErrorManager.HandleInfo(message, false);
            }
        }

        #endregion

        #region ILoadable methods

        public override bool Load()
        {
            Templates = new List<ITemplate>();
            Document = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched
            // while loading.
            Document.XmlResolver = null;
            Document.Load(FilePath);

            // Checkout state is reset on every load so a reload picks up changes made outside the
            // editor.
            if (RaveInstance.AssetManager.IsCheckedOut(FilePath, false) == true)
            {
                FileStatus localStatus = GetLockedStatus();
                // A checked-out file not locked by this user is treated as a local checkout; one
                // locked by this user is a real checkout.
                IsLocalCheckout = !localStatus.IsLockedByMe;
                IsCheckedOut = localStatus.IsLocked && localStatus.IsLockedByMe;
                Asset = null;

                if (IsCheckedOut || IsLocalCheckout)
                {
                    // The first changelist that holds the file supplies the asset; if none does,
                    // Asset stays null.
                    foreach (var changeList in RaveInstance.AssetManager.ChangeLists.Values)
                    {
                        Asset = changeList.GetAsset(FilePath);
                        if (Asset != null)
                        {
                            break;
                        }
                    }

                    // Guarding with Contains keeps the bank listed once across repeated loads.
                    if (!RaveInstance.CheckedOutBanks.Contains(this))
                    {
                        RaveInstance.CheckedOutBanks.Add(this);
                    }
                }
            }
            else
            {
                IsCheckedOut = false;
                IsLocalCheckout = false;
            }

            Dictionary<string, ITemplate> templateLut;

            // Create object instances
            foreach (XmlNode templateNode in Document.DocumentElement.ChildNodes)
            {
                // The lookup table for this type exists because the constructor creates it, so
                // this index does not throw for banks built through that constructor.
                templateLut = Template.TemplateLookupTables[Type];
                Template template = new Template(this, Type, templateNode,
                    TypeDefinitions, templateLut);

                Templates.Add(template);
            }

            return true;
        }

        /// <summary>
        /// Reloads the bank from its Xml file.
        /// </summary>
        /// <returns>
        /// True if the bank is reloaded successfully from the xml file, false otherwise.
        /// </returns>
        public override bool Reload()
        {
            // The old templates are copied before the list is cleared, because their referencers
            // must be moved to the new templates after loading.
            List<ITemplate> templates = new List<ITemplate>(Templates);

            // Outgoing references are dropped before the templates are unregistered, while
            // Templates still holds the old instances.
            RemoveReferences();
            foreach (ITemplate template in Templates)
            {
                // Additional code for template banks.
                template.RemoveDelegates();
                foreach (ITemplateProxyObject tpo in template.ProxyObjects)
                {
                    foreach (KeyValuePair<IObjectInstance, XmlNode> tpoVal in tpo.ExternalReferences)
                    {
                        tpoVal.Key.RemoveReferencer(tpoVal.Key);
                    }
                }

                // Each old name is removed from the shared per-type table so that Load can
                // register the new template under the same name.
                Template.TemplateLookupTables[Type].Remove(template.Name);
            }

            Templates.Clear();

            // show error messages about failure to load current bank
            if (!Load())
            {
                // On failure the bank is left with whatever Load built, and the old templates'
                // referencers are not recomputed.
                return false;
            }
            ComputeReferences();

            // update object refs that refer to the banks templates
            foreach (ITemplate template in templates)
            {
                List<ITemplateInstance> referencerList = new List<ITemplateInstance>();

                foreach (IReferencable objInst in template.Referencers)
                {
                    ITemplateInstance inst = objInst as ITemplateInstance;
                    if (null == inst)
                    {
                        // Only template instances may refer to a template; any other referencer
                        // stops the reload with an exception.
                        throw new Exception("Expected object of type ITemplateInstance");
                    }
                    // Each referencer is detached from the old template and collected first, then
                    // recomputed in a second pass, because recomputing inside the loop would
                    // modify Referencers while it is being enumerated.
                    inst.RemoveReferencer(template);
                    referencerList.Add(inst);
                }

                foreach (var referencer in referencerList)
                {
                    // Recomputing resolves the referencer against the newly loaded templates by
                    // name.
                    referencer.ComputeReferences(false);
                    ObjectInstance.ReportModifiedObject(referencer);
                }
            }

            // Raised only after every referencer has been updated, so listeners see a consistent
            // bank.
            RaiseBankStatusChanged();
            return true;
        }

        /// <summary>
        /// Removes all of the references that the objects in this bank have.
        /// </summary>
        /// <returns>
        /// True if the references were successfully removed.
        /// </returns>
        public bool RemoveReferences()
        {
            foreach (ITemplate template in Templates)
            {
                foreach (ObjectRef objRef in template.References)
                {
                    objRef.ObjectInstance.RemoveReferencer(template);
                }
            }

            return true;
        }

        #endregion

        #endregion
    }
}
