/*
 * Builds and drives a preview window for deleting a category and moving everything that uses it to
 * the parent category. The constructor walks the category and, recursively, every child category
 * named in a CategoryRef node. For each one it collects the objects that reference it, adds
 * volumes up down the tree, and for each blocking problem appends a line to Info and sets
 * InvalidDelete. It then lists the fields that differ from the parent as CategoryDiff rows and
 * shows the window. Delete is enabled only while InvalidDelete is false. It checks out the banks
 * of the sound referencers, gathers the references again, rewrites each one's Volume and Category
 * fields, and passes the category to DeleteAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using rage;
using rage.Compiler;
using rage.ToolLib;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using GalaSoft.MvvmLight.Command;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure;
using Rave.Utils;

namespace Rave.HierarchyBrowser.CategoriesBrowser
{
    public class CategoryDeleteViewModel
    {
        /// <summary>
        /// Receives the category once the referencing objects have been rewritten; Close sets it to
        /// null.
        /// </summary>
        public Action<IObjectInstance> DeleteAction;
        /// <summary>
        /// Cumulative volume per visited category: its own Volume plus its parent's cumulative
        /// value when the parent was visited first; filled by GetCategoryVolume and read when
        /// VolumeChanges entries are recorded.
        /// </summary>
        private Dictionary<IObjectInstance, double> _categoryVolumeDictionary;
        private ICommand _closeCommand;
        private ICommand _deleteCommand;
        private CategoryDeleteView _view;

        public IObjectInstance Category { get; private set; }
        public ObservableCollection<CategoryDiff> CategoryDiffs { get; private set; }
        public IObjectInstance ParentCategory { get; private set; }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(Close)); }
        }
        public ICommand DeleteCommand
        {
            // Created once on first access; the predicate keeps the command disabled while any
            // check has set InvalidDelete.
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(Delete, () => !InvalidDelete)); }
        }
        /// <summary>
        /// Newline-separated messages appended during the walk, one per blocking problem and one
        /// per child category that goes with the delete.
        /// </summary>
        public string Info { get; private set; }
        public bool InvalidDelete { get; private set; }
        /// <summary>
        /// Keyed by referencing object name: index 0 is its Volume when gathered, index 1 the value
        /// UpdateReferenceVolume writes, which is the old volume plus the category's cumulative
        /// volume.
        /// </summary>
        public Dictionary<string, double[]> VolumeChanges { get; private set; }

        /// <summary>
        /// Every referencer gathered from the category tree, including non-sound ones that block
        /// the delete; Delete rebuilds it before updating.
        /// </summary>
        private List<IObjectInstance> _objectInstanceNodes = new List<IObjectInstance>();

        public CategoryDeleteViewModel(IObjectInstance categoryInstance, IObjectInstance parentCategoryCategoryInstance)
        {
            InvalidDelete = false;
            Category = categoryInstance;
            ParentCategory = parentCategoryCategoryInstance;
            VolumeChanges = new Dictionary<string, double[]>();
            _categoryVolumeDictionary = new Dictionary<IObjectInstance, double>();
            // Runs before GetCategoryDiffs and LaunchWindow so Info and InvalidDelete are complete
            // when the window binds to them.
            GetReferenceNodes(categoryInstance, parentCategoryCategoryInstance);
            GetCategoryDiffs(categoryInstance, parentCategoryCategoryInstance);
            LaunchWindow();
        }

        public void Delete()
        {
            try
            {
                _view.Close();
                // Banks are checked out before any node is edited.
                CheckOutAllReferenceBanks();
                _objectInstanceNodes.Clear();
                // Refills the list from the current referencers so the edits match the hierarchy
                // at delete time; VolumeChanges keeps its earlier pairs because names already
                // present are not added again.
                GetReferenceNodes(Category, ParentCategory);
                UpdateVolumesAndReferences();
                DeleteAction.Raise(Category);
                MessageBox.Show(Application.Current.MainWindow, "Category " + Category.Name + " deleted");
            }
            catch (Exception e)
            {
                // Any exception in the sequence is reported instead of propagating; steps already
                // done are not undone.
                ErrorManager.HandleInfo(e.Message, false);
            }
        }

        public bool LaunchWindow()
        {
            // Non-modal window owned by the main window, with this view model as its DataContext.
            _view = new CategoryDeleteView(this)
                        {
                            Owner = Application.Current.MainWindow
                        };
            _view.Show();
            return true;
        }

        public void UpdateVolumesAndReferences()
        {
            foreach (var objectInstance in _objectInstanceNodes)
            {
                UpdateReferenceVolume(objectInstance);
                UpdateReferenceToParent(objectInstance);
            }
        }

        private bool CheckIfTypeSound(IObjectInstance objectInstance)
        {
            var type = objectInstance.TypeName;

            #region ForTemplatingSupport
            // A template instance has no sound type of its own, so the template is expanded to
            // find the element type it produces.
            if (type == "TemplateInstance")
            {
                var templateManagerName = objectInstance.Type + "_TEMPLATE";
                if (RaveInstance.AllBankManagers.ContainsKey(templateManagerName))
                {
                    IMetaDataCompiler compiler = RaveInstance.XmlBankCompiler.MetadataManagers[objectInstance.Type].Compiler;
                    rage.Templates.ITemplateManager manager = compiler.CreateTemplateManager();
                    //had a problem in the past caused by sorting the parameters in templates and the compiler expecting them in a certain order so now load all templates from parameter main and child banks
                    foreach (IXmlBank bank in RaveInstance.AllBankManagers[templateManagerName].Banks)
                    {
                        // Every bank of the template manager is loaded so the compiler sees all
                        // template definitions.
                        manager.Load(bank.Document.ToXDoc());
                    }


                    var template = objectInstance as ITemplateInstance;
                    if (template != null)
                    {
                        // The template node is copied into a fresh document under an Objects root
                        // so it can be processed alone without altering the original node.
                        var document = new XmlDocument();
                        document.AppendChild(document.CreateElement("Objects"));
                        XmlNode instance = document.ImportNode(template.Node, true);
                        if (document.DocumentElement != null)
                            document.DocumentElement.AppendChild(instance);

                        XDocument doc = document.ToXDoc();
                        manager.Process(doc);
                        if (doc.Root != null)
                            type = doc.Root.Descendants().First().Name.ToString();
                    }
                }
            }
            #endregion

            // Walks up InheritsFrom until a type named SOUND in any letter case is reached; a type
            // inheriting directly from Sound returns true on the second pass, while an unknown
            // definition or the end of the chain returns false.
            while (type != null)
            {
                if ("SOUND" == type.ToUpper())
                {
                    return true;
                }
                var typeDefinition = objectInstance.TypeDefinitions.FindTypeDefinition(type);
                if (typeDefinition == null)
                {
                    break;
                }
                type = typeDefinition.InheritsFrom;
            }
            return false;
        }

        private void CheckOutAllReferenceBanks()
        {
            // A set, so a bank that holds several referencers is checked out once.
            var bankCheckSet = new HashSet<IObjectBank>();
            foreach (var instance in _objectInstanceNodes)
            {
                if (instance == null)
                {
                    continue;
                }

                if (!instance.IsAutoGenerated && !(instance.Equals(ParentCategory)))
                {
                    if (CheckIfTypeSound(instance))
                    {
                        bankCheckSet.Add(instance.Bank);
                    }
                }
                
            }
            foreach (var objectBank in bankCheckSet)
            {
                objectBank.Checkout(false);
            }
        }

        /// <summary>
        /// Closes without changes and drops the references the view model holds.
        /// </summary>
        private void Close()
        {
            _view.Close();
            _objectInstanceNodes = null;
            Category = null;
            CategoryDiffs = null;
            DeleteAction = null;
        }

        private void GetCategoryDiffs(IObjectInstance category, IObjectInstance categoryParent)
        {
            CategoryDiffs = new ObservableCollection<CategoryDiff>();
            // Each child field of the category is compared with the parent's field of the same
            // name, or with the type's default value when the parent lacks it; comment fields
            // never produce a row.
            foreach (XmlNode xmlNode in category.Node.ChildNodes)
            {
                var catNode =
                    categoryParent.Node.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == xmlNode.Name);
                if (catNode == null)
                {
                    if (xmlNode.Name.ToUpper().Contains("COMMENT"))
                    {
                        continue;
                    }
                    string value = category.TypeDefinitions.FindTypeDefinition(category.TypeName).FindFieldDefinition(xmlNode.Name)
                            .DefaultValue;
                    // No default, or a child value already equal to the default, produces no row.
                    if (value == null || value.Equals(xmlNode.InnerText)) continue;
                    CategoryDiffs.Add(new CategoryDiff(xmlNode.Name, xmlNode.InnerText, value));
                }
                else
                {
                    if (catNode.Name.ToUpper().Contains("COMMENT"))
                    {
                        continue;
                    }
                    // For example, child Volume "2" against parent "0" adds a row; identical text
                    // adds none.
                    if (!catNode.InnerText.Equals(xmlNode.InnerText, StringComparison.InvariantCulture))
                    {
                        CategoryDiffs.Add(new CategoryDiff(xmlNode.Name, xmlNode.InnerText, catNode.InnerText));
                    }
                }
            }
        }

        private void GetCategoryVolume(IObjectInstance categoryObjectInstance, IObjectInstance parentCategoryInstance)
        {
            var volume =
                    categoryObjectInstance.Node.ChildNodes.Cast<XmlNode>()
                                   .FirstOrDefault(n => n.Name == "Volume");
            if (volume != null)
            {
                // A Volume marked overrideParent="yes" blocks the delete and is reported in Info.
                if (volume.Attributes != null && volume.Attributes["overrideParent"] != null &&
                        volume.Attributes["overrideParent"].Value == "yes")
                {
                    InvalidDelete = true;
                    Info += "Category " + categoryObjectInstance.Name + " is set to override parent volume\n";
                }

                // Example: parent cumulative -3 and child Volume "2" store -1; a parent not yet
                // visited, such as the top category's parent, leaves just the child's own value.
                if (_categoryVolumeDictionary.ContainsKey(parentCategoryInstance))
                {
                    _categoryVolumeDictionary[categoryObjectInstance] = (Convert.ToDouble(volume.InnerText, CultureInfo.InvariantCulture) + _categoryVolumeDictionary[parentCategoryInstance]);
                }
                else
                {
                    _categoryVolumeDictionary[categoryObjectInstance] = Convert.ToDouble(volume.InnerText, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                double parentVolume;
                // Without a Volume node the category takes its parent's cumulative value, or 0
                // when the parent was never visited, since TryGetValue leaves the default.
                _categoryVolumeDictionary.TryGetValue(parentCategoryInstance, out parentVolume);
                _categoryVolumeDictionary[categoryObjectInstance] = parentVolume;
            }
        }

        private void GetReferenceNodes(IObjectInstance categoryInstance, IObjectInstance parentCategoryInstance)
        {
            // Must run first: recording VolumeChanges below reads this category's cumulative
            // entry.
            GetCategoryVolume(categoryInstance, parentCategoryInstance);

            foreach (var reference in categoryInstance.Referencers)
            {
                var instance = reference as IObjectInstance;
                if (instance == null || instance.IsAutoGenerated ||
                    (instance.Equals(parentCategoryInstance)))
                {
                    continue;
                }
                // A non-sound referencer blocks the delete but is still added to the list below.
                if (!CheckIfTypeSound(instance))
                {
                    Info += "Category " + categoryInstance.Name + " has reference " + instance.Name + " which is of type " + instance.TypeName + "\n";
                    InvalidDelete = true;
                }
                CheckForNestedCategoryReference(instance, categoryInstance);
                //we store the instance node pointing at the original category
                _objectInstanceNodes.Add(instance);
                //We check if the reference has an attenuation field to store it's initial volume
                var attenNode = instance.Node.ChildNodes.Cast<XmlNode>()
                        .FirstOrDefault(node => node.Name == "Volume");

                if (attenNode == null)
                {
                    continue;
                }
                double value = Convert.ToDouble(attenNode.InnerText, CultureInfo.InvariantCulture);
                // Example: a referencer Volume of -6 under a category cumulative of -1 records
                // [-6, -7]; a name seen before keeps its first pair.
                if (!VolumeChanges.ContainsKey(instance.Name))
                {
                    VolumeChanges.Add(instance.Name, new[]{value, value + _categoryVolumeDictionary[categoryInstance]});
                }
            }

            // Each child category is walked with this category as parent, so its cumulative volume
            // builds on this one.
            foreach (XmlNode node in categoryInstance.Node.ChildNodes)
            {
                if (node.Name == "CategoryRef" && !string.IsNullOrEmpty(node.InnerText))
                {
                    Info += "Child category " + node.InnerText + "will be deleted\n";
                    GetReferenceNodes(categoryInstance.ObjectLookup[node.InnerText], categoryInstance);
                }
            }
        }

        private void CheckForNestedCategoryReference(IObjectInstance objectInstance, IObjectInstance categoryInstance)
        {
            // Flags a referencer that also reaches the category indirectly: if any object it
            // references itself references the category, the first match is reported and the loop
            // stops.
            foreach (var instance in objectInstance.References)
            {
                var referencedInstance = instance.ObjectInstance;
                if (referencedInstance == null || referencedInstance.IsAutoGenerated)
                {
                    continue;
                }

                if (referencedInstance.References.Select(p => p.ObjectInstance).Contains(categoryInstance))
                {
                    Info += "Category has reference " + objectInstance.Name +
                            " which has " + referencedInstance.Name +
                            " referencing the same category\n";
                    InvalidDelete = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Points the Category field at the parent's name; objects without a Category field are
        /// left untouched.
        /// </summary>
        private void UpdateReferenceToParent(IObjectInstance refobjectInstance)
        {
            var node = refobjectInstance.Node.ChildNodes.Cast<XmlNode>()
                        .FirstOrDefault(n => n.Name == "Category");
            if (node == null)
            {
                return;
            }
            node.InnerText = ParentCategory.Name;

            refobjectInstance.MarkAsDirty();
        }

        /// <summary>
        /// Writes index 1 of the VolumeChanges pair; an entry exists for every gathered object that
        /// had a Volume node.
        /// </summary>
        private void UpdateReferenceVolume(IObjectInstance refobjectInstance)
        {
            XmlNode node =
                refobjectInstance.Node.ChildNodes.Cast<XmlNode>()
                        .FirstOrDefault(n => n.Name == "Volume");
            if (node == null)
            {
                return;
            }
            var vol = VolumeChanges[refobjectInstance.Name][1];

            node.InnerText = vol.ToString(CultureInfo.InvariantCulture);

            refobjectInstance.MarkAsDirty();
        }
    }

    /// <summary>
    /// One row of the diff list: field name, the child's value, and the parent's value or the type
    /// default when the parent lacks the field.
    /// </summary>
    public class CategoryDiff
    {
        public string PropertyName { get; set; }

        public CategoryDiff(string propertyName, string valueInChild, string valueInParent)
        {
            PropertyName = propertyName;
            ValueInChild = valueInChild;
            ValueInParent = valueInParent;
        }

        public string ValueInChild { get; set; }
        public string ValueInParent { get; set; }
    }
}
