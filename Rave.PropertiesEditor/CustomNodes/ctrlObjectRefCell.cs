/*
 * Shows one object-reference field of an object instance as a link cell in the properties grid and
 * lets the user change its target. Init finds the field's XML node and matches its text against
 * the instance's reference list to find the target object. It then picks the link text and colour:
 * grey for default or unset, the normal link colour for a set value, and red for stored text that
 * matches no reference and has no default. A plain click raises OnObjectRefClick. A Ctrl+click, a
 * context-menu "New" item or a dropped wave or sound node all end in SetSoundReference, which
 * swaps the reference on both objects, writes the name into the node and marks the instance dirty.
 * OnRemove undoes the same bookkeeping and deletes the node.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Forms = System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.UIControls.AutoComplete;
using Rave.UIControls;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.UIControls.TreeGridView;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Controls.Forms.Popups;
using Rave.Utils;
using Rave.Types;
using System.Xml;

namespace Rave.PropertiesEditor.CustomNodes
{
    class ctrlObjectRefCell : DataGridViewLinkCell, IFieldCell, IObjectRef
    {
        private static readonly Color DefaultValueLinkColor = Color.DarkGray;
        /// <summary>
        /// Captures the base link colour at construction, before Init greys it, so set values can
        /// be shown in it again.
        /// </summary>
        private readonly Color customValueLinkColor;
        private string m_alias;
        private ToolStripMenuItem m_editMenuItem;
        private IFieldDefinitionInstance m_fieldInstance;
        /// <summary>
        /// XML element that holds the referenced object's name; null until the field is stored.
        /// </summary>
        private XmlNode m_fieldNode;
        private XmlNode m_instanceNode;
        /// <summary>
        /// Resolved target object; null when the field is unset or its stored name matched no
        /// reference.
        /// </summary>
        private IObjectInstance m_object;
        /// <summary>
        /// The owning object, whose reference list and XML node this cell edits.
        /// </summary>
        private IObjectInstance m_objectInstance;
        private ToolStripMenuItem m_removeMenuItem;



        public ctrlObjectRefCell()
        {
            customValueLinkColor = LinkColor;
        }


        public event Action<IObjectInstance> OnObjectEditClick;

        public event Action<IObjectInstance> OnObjectRefClick;

        public bool IsDefaultValue
        {
            // True when no node is stored, or when the stored text equals the field default
            // exactly (ordinal string comparison).
            get { return m_fieldNode == null || m_fieldInstance.DefaultValue == m_fieldNode.InnerText; }
        }

        public CellType Type
        {
            get
            {
                return CellType.OBJECTREF;
            }
        }

        /// <summary>
        /// Drops are ignored on read-only instances; a dropped wave is first wrapped in a newly
        /// created sound.
        /// </summary>
        public void Drop(WaveNode wn)
        {
            if (!m_objectInstance.IsReadOnly)
            {
                SetSoundReferenceToNewWaveWrapperSound(wn);
            }
        }

        public void Drop(SoundNode sn)
        {
            if (!m_objectInstance.IsReadOnly)
            {
                SetSoundReference(sn.ObjectInstance);
            }
        }

        public void Init(IObjectInstance objectInstance, XmlNode instanceNode, IFieldDefinitionInstance fieldInstance, string fieldAlias,string objectTypeToCreate)
        {
            // Returns without touching any state when there is no instance, so the cell keeps
            // whatever it showed before.
            if(objectInstance == null)
                return;

            // Starts with no target and grey colours; the parameterless Init below recolours the
            // link if it finds a reference.
            m_object = null;
            LinkColor = DefaultValueLinkColor;
            VisitedLinkColor = DefaultValueLinkColor;
            m_fieldInstance = fieldInstance;
            m_instanceNode = instanceNode;
            m_objectInstance = objectInstance;
            // The alias falls back to the field name when none is given.
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;

            Init();
            var rightClickMenu = new ContextMenuStrip();

            if(objectInstance.GetType() != typeof(ITemplateInstance) && objectInstance.Bank.GetType() != typeof(ITemplateBank))
            {
                m_editMenuItem = new ToolStripMenuItem("Edit", null, OnEdit);
                rightClickMenu.Items.Add(m_editMenuItem);
            }
            if(!objectInstance.IsReadOnly)
            {
                m_removeMenuItem = new ToolStripMenuItem("Remove", null, OnRemove);
                rightClickMenu.Items.Add(m_removeMenuItem);
                // The New submenu exists only for editable instances, and it may create an object
                // at once when objectTypeToCreate names one of the allowed types.
                AddAllowedTypeItems(fieldInstance, rightClickMenu, objectTypeToCreate );
            }          

            ContextMenuStrip = rightClickMenu;
            // The Opening handler hides Edit and Remove while there is no target.
            ContextMenuStrip.Opening += OnContextMenuOpening;
        }

        #region Overrides of DataGridViewCell

        protected override void Dispose(bool disposing)
        {
 	        m_object = null;
			m_instanceNode = null;
			m_fieldInstance = null;
			m_fieldNode = null;
			if (ContextMenuStrip != null) {
				// Unhooks the Opening handler before dropping the menu, so the strip no longer
				// calls back into this cell.
				ContextMenuStrip.Opening -= OnContextMenuOpening;
				ContextMenuStrip = null;
			}
			base.Dispose(disposing);
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            // Reads modifier state through the WPF Keyboard class; only Control on its own
            // qualifies, so Ctrl+Shift takes the plain-click path.
            var mods = System.Windows.Input.Keyboard.Modifiers;
            if (!m_objectInstance.IsReadOnly && mods == System.Windows.Input.ModifierKeys.Control)
            {
                IEnumerable<string> descendants = null;
                if (!string.IsNullOrEmpty(m_fieldInstance.AllowedType))
                {
                    // Uses the first loaded type-definition set that knows the allowed type; the
                    // names of its descendant types are passed to the name box.
                    foreach (var typeDefs in RaveInstance.AllTypeDefinitions.Values)
                    {
                        var type = typeDefs.FindTypeDefinition(m_fieldInstance.AllowedType);
                        // some sound types may not exist in all SoundTypes, just continue looking
                        if (type != null)
                        {
                            descendants = type.GetDescendantTypes().Select(p => p.Name);
                            ObjectNameBox.Create(descendants, SetSoundReference);
                            break;
                        }
                    }
                }
                // Reached when the field names no allowed type or when no definition set defines
                // it.
                if (descendants == null)
                {
                    ObjectNameBox.Create(null, SetSoundReference);
                }
            }
            else
            {
                if (OnObjectRefClick != null)
                {
                    // With no resolved target it falls back to a lookup by the default name, so a
                    // default-valued field can still open its object; the handler may receive
                    // null.
                    IObjectInstance objectInstance = m_object;
                    if (null == objectInstance)
                    {
                        string defaultName = m_fieldInstance.DefaultValue;
                        if (null != defaultName)
                        {
                            objectInstance = ObjectInstance.GetObjectMatchingName(defaultName);
                        }
                    }
                    OnObjectRefClick(objectInstance);    
                }
            }
        }

        #endregion

		/// <summary>
		/// Depth-first search that removes fieldNode from whichever node under parent holds it as a
		/// direct child. It returns false when fieldNode is nowhere under parent. Example: for
		/// instance &gt; Group &gt; Field, the first level fails and the recursion into Group
		/// removes Field.
		/// </summary>
		private static bool RemoveNode(XmlNode parent, XmlNode fieldNode)
		{
			bool foundAsChild = false;
			foreach (XmlNode childNode in parent.ChildNodes)
			{
				if (childNode == fieldNode)
				{
					foundAsChild = true;
				}
			}
			if (foundAsChild)
			{
				parent.RemoveChild(fieldNode);
				return true;
			}

			// Any stops at the first subtree that removed the node, so later children are not
			// searched.
			return parent.ChildNodes.Cast<XmlNode>().Any(childNode => RemoveNode(childNode, fieldNode));
		}

        private void AddAllowedTypeItems(IFieldDefinitionInstance fieldInstance, ToolStrip menu,string objectTypeToCreate)
        {
            // Each allowed type becomes one New entry, and all of them share OnAddNewObject, which
            // reads the type name back from the item text.
            var passTypes = fieldInstance.TypeDefinition.TypeDefinitions.GetAllowedTypes(fieldInstance.FieldDef);
            if (passTypes.Count > 0)
            {
                var subItems = passTypes.Select(type => new ToolStripMenuItem(type.Name, null, OnAddNewObject)).ToArray();
                menu.Items.Add(new ToolStripMenuItem("New", null, subItems));
                if(!string.IsNullOrEmpty(objectTypeToCreate))
                {
                    var item = subItems.Where(subItem => subItem.Text == objectTypeToCreate).FirstOrDefault();
                    if(item != null)
                    {
                        // Runs the create flow at once, including the name prompt, when the caller
                        // asked for a matching type.
                        OnAddNewObject(item,null);
                    }
                }
            }
        }

        private void Init()
        {
            if (m_instanceNode == null)
                return;

            // When the instance node itself carries the field's name it is used as the field node;
            // otherwise the alias child is searched.
            m_fieldNode = m_instanceNode.Name != m_fieldInstance.Name ? PropertyEditorUtil.FindXmlNode(m_alias, m_instanceNode) : m_instanceNode;

            if (m_fieldNode != null)
            {
                // Matching is by node text, so the first reference whose node holds the same name
                // becomes the target.
                foreach (var objectRef in m_objectInstance.References)
                {
                    if (objectRef.Node.InnerText == m_fieldNode.InnerText)
                    {
                        m_object = objectRef.ObjectInstance;
                        break;
                    }
                }
            }

            if (null != m_object)
            {
                Value = m_object.Name;
                if (m_object.Name == m_fieldInstance.DefaultValue)
                {
                    LinkColor = DefaultValueLinkColor;
                    VisitedLinkColor = DefaultValueLinkColor;
                }
                else
                {
                    LinkColor = customValueLinkColor;
                    VisitedLinkColor = customValueLinkColor;
                }
            }
            else
            {
                // Shown text is the default when one exists; otherwise it is the stored text
                // marked as invalid, or "null" when nothing is stored.
                var invalidRef = m_fieldNode != null ? m_fieldNode.InnerXml + " (Invalid Reference)" : "null";
                Value = !string.IsNullOrEmpty(m_fieldInstance.DefaultValue) ? m_fieldInstance.DefaultValue : invalidRef;

                // Red appears only for a stored but unmatched value with no default to fall back
                // on.
                if (m_fieldNode != null && string.IsNullOrEmpty(m_fieldInstance.DefaultValue))
                {
                    LinkColor = Color.Red;
                    VisitedLinkColor = Color.Red;
                }
                else
                {
                    LinkColor = DefaultValueLinkColor;
                    VisitedLinkColor = DefaultValueLinkColor;                     
                }
            }
        }

        private void OnAddNewObject(object sender, EventArgs e)
        {
            var sub = sender as ToolStripMenuItem;
            if (sub != null)
            {
                // The suggested name is the owner's name followed by an underscore.
                frmSimpleInput.InputResult result = frmSimpleInput.GetInput(string.Format("Enter a name for the new {0}", sub.Text), m_objectInstance.Name + "_");
                if (result.HasBeenCancelled)
                    return;

                string objName = result.data;
                // Keeps asking until the name passes the collision check; cancelling at either
                // prompt creates nothing.
                while (ObjectInstance.CheckForNameAndHashCollision(objName, "BASE"))
                {
                    result = frmSimpleInput.GetInput("That name is already in use or hash collision. Enter another name", objName);
                    if (result.HasBeenCancelled)
                        return;
                    objName = result.data;
                }

                // The type definition is resolved from the clicked item's text.
                var newObjInst = TypeUtils.GenerateNewObjectInstance(m_objectInstance.Bank, objName, m_objectInstance.VirtualFolderName,
                                                                     m_objectInstance.ObjectLookup, m_fieldInstance.TypeDefinition.TypeDefinitions.FindTypeDefinition(sub.Text));

                if (newObjInst != null)
                {
                    SetSoundReference(newObjInst);
                }
            }
        }

        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            // An empty menu is cancelled rather than shown as a blank strip.
            if (ContextMenuStrip.Items.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            bool visible = m_object != null;

            if (m_editMenuItem != null)
                m_editMenuItem.Visible = visible;
            if (m_removeMenuItem != null)
                m_removeMenuItem.Visible = visible;
        }

        private void OnEdit(object sender, EventArgs e)
        {
            if (OnObjectEditClick != null) {
                OnObjectEditClick(m_object);
            }
        }

        private void OnRemove(object sender, EventArgs e)
        {
            // Both sides of the link are removed before the XML node is deleted, and then the cell
            // is reset to its unset look.
            m_object.RemoveReferencer(m_objectInstance);
            m_objectInstance.RemoveReference(m_object, m_fieldNode);
            // The search starts at the whole instance node, because the field node may sit inside
            // nested elements.
            if (!RemoveNode(m_objectInstance.Node, m_fieldNode))
            {
                ErrorManager.HandleError("Unable to remove node", false);
            }
            m_objectInstance.MarkAsDirty();
            m_object = null;
            m_fieldNode = null;
            Value = "null";
            LinkColor = DefaultValueLinkColor;
            VisitedLinkColor = DefaultValueLinkColor;
        }

        private void SetSoundReference(string objectName)
        {
            SetSoundReference(ObjectInstance.GetObjectMatchingName(objectName));
        }

        private void SetSoundReference(IObjectInstance newSound)
        {
			if (m_object!=null
				&& m_objectInstance.Bank.GetType()==typeof(ITemplateBank))
			{
				return;
			}

            // Rejects objects whose type the field does not allow.
            if (!ObjectInstance.CheckForAllowedType(newSound, m_fieldInstance.FieldDef, true))
            {
                return;
            }

            if (m_objectInstance.CanAddReferences(newSound))
            {
                // int.MaxValue means there was no previous target. Otherwise the old reference's
                // list position is kept, so the new reference is added at that index instead of
                // with -1.
                int listIndex = int.MaxValue;
                if (m_object != null)
                {
                    m_object.RemoveReferencer(m_objectInstance);
                    listIndex = m_objectInstance.FindReferenceListIndex(m_object, m_fieldNode);
                }
                m_objectInstance.RemoveReference(m_object, m_fieldNode);
                m_object = newSound;
                LinkColor = customValueLinkColor;
                VisitedLinkColor = customValueLinkColor;
                if (m_fieldNode == null)
                {
                    // Creates the field element under the instance node the first time a reference
                    // is set.
                    m_fieldNode = m_instanceNode.OwnerDocument.CreateElement(m_alias);
                    m_instanceNode.AppendChild(m_fieldNode);
                }

                if (listIndex != int.MaxValue)
                    m_objectInstance.AddReference(m_object, m_fieldNode, listIndex);
                else
                    m_objectInstance.AddReference(m_object, m_fieldNode, -1);
                // Keeps both sides in step: the owner lists the target as a reference, and the
                // target lists the owner as a referencer.
                m_object.AddReferencer(m_objectInstance);

                m_fieldNode.InnerText = m_object.Name;
                m_objectInstance.MarkAsDirty();
                Value = m_object.Name;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid child");
            }
        }

        private void SetSoundReferenceToNewWaveWrapperSound(WaveNode wave)
        {
            // Case-insensitive check on the bank type, so wrapper sounds are created only inside
            // sound banks.
            if(m_objectInstance.Bank.Type.ToUpper() != "SOUNDS")
            {
                ErrorManager.HandleInfo("Can only perform this action on sounds", false);
                return;
            }

            var newObjInst = TypeUtils.CreateWrapperSound(m_objectInstance.Bank, Configuration.WaveWrapperSoundType, wave);
            TypeUtils.ReportNewObjectCreated(newObjInst);
            SetSoundReference(newObjInst);
        }
    }
}
