/*
 * DataGridView link cell that shows and edits an object-reference field of a templated object,
 * where the instance may override the template's reference. Init finds the template field node,
 * follows its ExposeAs alias to the instance node, and shows the referenced object's name: first
 * from the instance node, then from the template node, otherwise "null". Dropped sound or wave
 * nodes go through SetSoundReference. That method checks the allowed type, replaces the parent
 * object's reference at the same list index, exposes the field on the first override and writes
 * the new name into the XML. The Remove menu item deletes the instance override and falls back to
 * showing the template node's text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.CustomNodes;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.ObjectBrowser.Infrastructure.Nodes;
namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    internal class ctrlTemplateObjectRefCell : DataGridViewLinkCell, ITemplateFieldCell, IObjectRef
    {
        #region Fields

        /// <summary>
        /// Exposed name of the field; empty until it is read from ExposeAs or generated in
        /// SetSoundReference.
        /// </summary>
        private string m_alias;

        private IFieldDefinition m_field;

        private XmlNode m_fieldNode;

        /// <summary>
        /// Created on the first Init only, so calling Init again does not attach the Opening
        /// handler twice.
        /// </summary>
        private ContextMenuStrip m_menu;

        /// <summary>
        /// Object referenced by the instance's own node; null when the instance has no override,
        /// which also suppresses the context menu.
        /// </summary>
        private IObjectInstance m_object;

        private XmlNode m_parentNode;

        /// <summary>
        /// Instance object whose References are searched in Init and changed on drop or remove.
        /// </summary>
        private IObjectInstance m_parentObject;

        private ITemplate m_template;

        private XmlNode m_templateFieldNode;

        /// <summary>
        /// Object referenced by the template node; used only when the instance has no override.
        /// </summary>
        private IObjectInstance m_templateObject;

        private XmlNode m_templateParentNode;

        private IObjectInstance m_templateParentObject;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Wraps the dropped wave in a newly created wrapper sound. Like the SoundNode overload, it
        /// ignores the drop when the template parent object is read-only.
        /// </summary>
        public void Drop(WaveNode wn)
        {
            if (!m_templateParentObject.IsReadOnly)
            {
                SetSoundReferenceToNewWaveWrapperSound(wn);
            }
        }

        public void Drop(SoundNode sn)
        {
            if (!m_templateParentObject.IsReadOnly)
            {
                SetSoundReference(sn.ObjectInstance);
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// True only when the instance has its own node and that node's text differs from the
        /// template node's text.
        /// </summary>
        public bool OverridesTemplate
        {
            get
            {                
                return m_fieldNode == null ? false : m_fieldNode.InnerText != m_templateFieldNode.InnerText;
            }
        }

        /// <summary>
        /// Default when neither node exists, when only the template node exists and holds the field
        /// default, or when the instance node holds the field default.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                return (m_fieldNode == null && m_templateFieldNode == null)
                       || (m_fieldNode == null && m_field.DefaultValue == m_templateFieldNode.InnerText)
                       || (m_fieldNode != null && m_fieldNode.InnerText == m_field.DefaultValue);
            }
        }

        public TemplateCellType Type
        {
            get { return TemplateCellType.OBJECTREF; }
        }

        #endregion Properties

        /// <summary>
        /// Raised on click with the instance's referenced object, which is null when there is no
        /// override.
        /// </summary>
        public event Action<IObjectInstance> OnObjectRefClick;
        #region Public methods

        /// <summary>
        /// Rebinds the cell: it clears both referenced objects and shows "null" until a matching
        /// reference is found below.
        /// </summary>
        public void Init(ITemplate template, IObjectInstance o, IObjectInstance templateObject, XmlNode parentNode,
            XmlNode templateParentNode, IFieldDefinition field)
        {
            m_template = template;
            m_object = null;
            m_parentObject = o;
            m_templateObject = null;
            m_templateParentObject = templateObject;
            m_templateParentNode = templateParentNode;
            m_parentNode = parentNode;
            m_field = field;
            m_fieldNode = null;
            m_alias = string.Empty;
            Value = "null";
            // When the template parent node is itself named after the field, it serves as the
            // field node rather than being searched beneath.
            m_templateFieldNode = (m_templateParentNode.Name == m_field.Name)
                                      ? templateParentNode
                                      : PropertyEditorUtil.FindXmlNode(field.Name, m_templateParentNode);
            if (m_templateFieldNode != null && m_templateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_alias = m_templateFieldNode.Attributes["ExposeAs"].Value;
            }
            if (m_alias != string.Empty)
            {
                m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            }
            if (m_fieldNode != null)
            {
                // References are matched by node identity: the entry whose Node is this exact
                // XmlNode.
                foreach (ObjectRef objRef in m_parentObject.References)
                {
                    if (objRef.Node == m_fieldNode)
                    {
                        m_object = objRef.ObjectInstance;
                        Value = m_object.Name;
                        break;
                    }
                }
            }
            else if (m_templateFieldNode != null)
            {
                foreach (var objRef in m_templateParentObject.References)
                {
                    if (objRef.Node == m_templateFieldNode)
                    {
                        m_templateObject = objRef.ObjectInstance;
                        Value = m_templateObject.Name;
                        break;
                    }
                }
            }
            if (m_menu == null)
            {
                m_menu = new ContextMenuStrip();
                m_menu.Items.Add(new ToolStripMenuItem("Remove", null, OnRemoveClicked));
                ContextMenuStrip = m_menu;
                ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            }
        }

    

        /// <summary>
        /// Cancels the menu when there is no instance override, so Remove is offered only when it
        /// has something to remove.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (m_object == null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Subscribers are notified after the base click handling.
        /// </summary>
        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);

            if (OnObjectRefClick != null)
            {
                OnObjectRefClick(m_object);
            }
        }

        /// <summary>
        /// Removes the link in both directions, deletes the field's XML from the parent object,
        /// recomputes its references, marks it dirty and shows the template's text again.
        /// </summary>
        private void OnRemoveClicked(object sender, EventArgs e)
        {
            if (m_object != null)
            {
                m_object.RemoveReferencer(m_parentObject);
                m_parentObject.RemoveReference(m_object, m_fieldNode);
                // When the field node is not a direct child of the object's root node, its parent
                // element is removed instead, and that parent must then be a direct child.
                var removeFieldNode = m_parentObject.Node.ChildNodes.Cast<XmlNode>().Any(n => n == m_fieldNode);
                m_parentObject.Node.RemoveChild(removeFieldNode ? m_fieldNode : m_fieldNode.ParentNode);
                m_parentObject.ComputeReferences(false);
                m_parentObject.MarkAsDirty();
                m_object = null;
                m_fieldNode = null;
                Value = m_templateFieldNode.InnerText;
            }
        }

        #region Utils

        /// <summary>
        /// The new wrapper sound is made in the template object's bank, using the configured
        /// wrapper sound type, and is reported as created before it is assigned.
        /// </summary>
        private void SetSoundReferenceToNewWaveWrapperSound(WaveNode wave)
        {
            var sound =Rave.Types.TypeUtils.CreateWrapperSound(m_templateParentObject.Bank, Rave.Utils.Configuration.WaveWrapperSoundType, wave);
            Types.TypeUtils.ReportNewObjectCreated(sound);
            SetSoundReference(sound);
        }       

      
        private void SetSoundReference(IObjectInstance newSound)
        {
            if (m_field.AllowedType != null)
            {
                var found = false;
                ITypeDefinition typeDef;
                var type = newSound.TypeName;
                while (type != null || found)
                {
                    // The match ignores case; on a mismatch the type's InheritsFrom parent is
                    // tried next, so a sound whose base type matches the allowed type is accepted.
                    if (m_field.AllowedType.ToUpper() == type.ToUpper())
                    {
                        found = true;
                        break;
                    }
                    typeDef = newSound.TypeDefinitions.FindTypeDefinition(type);
                    type = typeDef.InheritsFrom;
                }
                if (!found)
                {
                    var msg = new StringBuilder();
                    msg.Append("Invalid child type. Child must be of type: ");
                    msg.Append(m_field.AllowedType);
                    MessageBox.Show(msg.ToString());
                    return;
                }
            }
            // The parent object decides whether the sound may be referenced; otherwise only
            // "Invalid child" is shown and nothing changes.
            if (m_parentObject.CanAddReferences(newSound))
            {
                // int.MaxValue marks that no earlier reference was replaced, so there is no index
                // to reuse.
                var index = int.MaxValue;
                if (m_object != null)
                {
                    m_object.RemoveReferencer(m_parentObject);
                    index = m_parentObject.FindReferenceListIndex(m_object, m_fieldNode);
                    m_parentObject.RemoveReference(m_object, m_fieldNode);
                }
                else if (m_templateObject != null)
                {
                    // With only a template reference, the slot index comes from the template
                    // object's reference list, so the override takes the template's position.
                    m_templateObject.RemoveReferencer(m_parentObject);
                    index = m_templateParentObject.FindReferenceListIndex(m_templateObject, m_templateFieldNode);
                    m_parentObject.RemoveReference(m_templateObject, m_templateFieldNode);
                }

                m_object = newSound;

                if (m_fieldNode == null)
                {
                    // Same alias rule as the numeric editor: "Sound" with "sound" already exposed
                    // becomes "sound1".
                    if (m_alias == string.Empty)
                    {
                        var exposed = m_template.GetExposedFieldNames();
                        var tempName = m_field.Name.ToLower();
                        var count = 1;
                        while (exposed.Contains(tempName))
                        {
                            tempName = m_field.Name.ToLower() + count;
                            ++count;
                        }
                        
                        m_alias = tempName;
                    }
                    // When missing, the template node is created with the field default and then
                    // carries the ExposeAs attribute linking it to the new instance node.
                    if (m_templateFieldNode == null)
                    {
                        m_templateFieldNode = m_templateParentNode.OwnerDocument.CreateElement(m_field.Name);
                        m_templateParentNode.AppendChild(m_templateFieldNode);
                        m_templateFieldNode.InnerText = m_field.DefaultValue;
                    }
                    ((XmlElement)m_templateFieldNode).SetAttribute("ExposeAs", m_alias);

                    m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                    m_parentNode.AppendChild(m_fieldNode);
                }

                // Reusing the earlier index keeps the replacement at the same position in the
                // reference list; otherwise -1 is passed.
                if (index != Int32.MaxValue)
                {
                    m_parentObject.AddReference(m_object, m_fieldNode, index);
                }
                else
                {
                    m_parentObject.AddReference(m_object, m_fieldNode, -1);
                }             
                // The back-reference is recorded on the sound so that it knows the parent object
                // refers to it.
                m_object.AddReferencer(m_parentObject);
                // The XML stores the referenced object's name as the node text.
                m_fieldNode.InnerText = m_object.Name;
                m_templateParentObject.MarkAsDirty();
                m_parentObject.MarkAsDirty();
                Value = m_object.Name;
            }
            else
            {
                MessageBox.Show("Invalid child");
            }
        }
        #endregion Utils

        /// <summary>
        /// Unhooks the Opening handler before clearing the menu; this expects Init to have run,
        /// since ContextMenuStrip is dereferenced.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_object = null;
            m_parentNode = null;
            m_field = null;
            m_fieldNode = null;
            ContextMenuStrip.Opening -= ContextMenuStrip_Opening;
            ContextMenuStrip = null;
            base.Dispose(disposing);
        }

        #endregion Public methods
    }
}
