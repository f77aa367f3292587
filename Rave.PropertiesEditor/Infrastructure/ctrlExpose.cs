/*
 * Edits the ExposeAs attribute on a field's XML element beneath a parent node. Setup binds the
 * control to an object, a field and a parent node, and loads the current attribute without writing
 * anything back. After that, every text change writes to the XML: the attribute is set, or removed
 * when the text is cleared. The field's element is created from its default value when it is
 * missing, and the object is marked dirty. Read-only objects get a read-only box and no writes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.Infrastructure
{
    /// <summary>
    /// The name a field of a template's object is exposed as (its ExposeAs attribute), which the
    /// template's instances set. Typing a name exposes the field (adding its element with the
    /// default value when missing); clearing it stops exposing it.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlExpose : UserControl
    {
        private const string ExposeAs = "ExposeAs";
        private readonly TextBox m_text;
        private IFieldDefinitionInstance m_fieldInstance;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;
        /// <summary>
        /// True only while Setup loads the text, so that load is not taken as a user edit.
        /// </summary>
        private bool m_settingUp;

        public ctrlExpose()
        {
            m_text = new TextBox { Dock = DockStyle.Fill };
            m_text.TextChanged += OnTextChanged;
            Controls.Add(m_text);
            // Sizes the control to exactly one text box high.
            Height = m_text.Height;
        }

        public string Value
        {
            get { return m_text.Text; }
        }

        public void Setup(IObjectInstance objectInstance, IFieldDefinitionInstance fieldInstance, XmlNode parentNode)
        {
            m_objectInstance = objectInstance;
            m_fieldInstance = fieldInstance;
            m_parentNode = parentNode;
            XmlNode fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parentNode);
            m_settingUp = true;
            // A missing element or a missing attribute both load as empty text.
            m_text.Text = fieldNode != null && fieldNode.Attributes[ExposeAs] != null ? fieldNode.Attributes[ExposeAs].Value : string.Empty;
            m_settingUp = false;
            m_text.ReadOnly = objectInstance.IsReadOnly;
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Skips the load in Setup, any change before Setup has bound an object, and read-only
            // objects.
            if (m_settingUp || m_objectInstance == null || m_objectInstance.IsReadOnly)
            {
                return;
            }
            // The element is looked up again on every change, since an earlier change may have
            // created it.
            var fieldNode = (XmlElement)PropertyEditorUtil.FindXmlNode(m_fieldInstance.Name, m_parentNode);
            if (string.IsNullOrEmpty(m_text.Text))
            {
                // Clearing a name that was never set changes nothing, and the object is not marked
                // dirty.
                if (fieldNode == null || !fieldNode.HasAttribute(ExposeAs))
                {
                    return;
                }
                fieldNode.RemoveAttribute(ExposeAs);
            }
            else
            {
                if (fieldNode == null)
                {
                    fieldNode = m_parentNode.OwnerDocument.CreateElement(m_fieldInstance.Name);
                    // A new element gets the field's default value, or empty text when the field
                    // has none.
                    fieldNode.InnerText = m_fieldInstance.DefaultValue ?? string.Empty;
                    m_parentNode.AppendChild(fieldNode);
                }
                fieldNode.SetAttribute(ExposeAs, m_text.Text);
            }
            // Reached only when the attribute was actually set or removed.
            m_objectInstance.MarkAsDirty();
        }
    }
}
