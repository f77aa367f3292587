/*
 * Base for template instance cells whose shown text depends on which XML element holds the value.
 * GetValue finds the template element by field name and the instance element by its ExposeAs
 * alias, and caches both. OverridesTemplate and IsDefaultValue read those cached nodes, so they
 * reflect the XML as of Init or the last GetValue call. Subclasses supply only the display text
 * and the cell type.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// What the enum and slider cells of a template instance share: the value in effect is the
    /// instance's element named by the field's ExposeAs alias, else the template's, else the
    /// default, shown as FormatValue makes it.
    /// </summary>
    [DesignerCategory("code")]
    public abstract class ctrlTemplateValueCell : DataGridViewTextBoxCell, ITemplateFieldCell
    {
        protected IFieldDefinition m_Field;
        protected ITypedObjectInstance m_Object;
        protected XmlNode m_ParentNode;
        protected ITemplate m_Template;
        protected ITypedObjectInstance m_TemplateObject;
        protected XmlNode m_TemplateParentNode;
        private XmlNode m_FieldNode;
        private XmlNode m_TemplateFieldNode;

        public bool OverridesTemplate
        {
            // True when the instance has its own element and either the template has none or the
            // texts differ. Example: template "5", instance "5" gives false; instance "7" gives
            // true.
            get { return m_FieldNode != null && (m_TemplateFieldNode == null || m_FieldNode.InnerText != m_TemplateFieldNode.InnerText); }
        }

        public bool IsDefaultValue
        {
            get
            {
                XmlNode node = m_FieldNode ?? m_TemplateFieldNode;
                // A field stored nowhere counts as default, and so does one whose effective text
                // equals the definition's default.
                return node == null || node.InnerText == m_Field.DefaultValue;
            }
        }

        public abstract TemplateCellType Type { get; }

        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field)
        {
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field;
            // The fields are set before GetValue runs, because GetValue reads all of them.
            Value = GetValue();
        }

        protected string GetValue()
        {
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);
            // The instance element is searched for only through the alias; with no ExposeAs
            // attribute the instance value is ignored even if an element by that name exists.
            m_FieldNode = m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null
                ? PropertyEditorUtil.FindXmlNode(m_TemplateFieldNode.Attributes["ExposeAs"].Value, m_ParentNode)
                : null;
            XmlNode node = m_FieldNode ?? m_TemplateFieldNode;
            // The default is used only when neither element exists; an element that exists but is
            // empty gives empty text.
            return FormatValue(node != null ? node.InnerText : m_Field.DefaultValue);
        }

        /// <summary>
        /// The text shown for a stored value.
        /// </summary>
        protected abstract string FormatValue(string value);
    }
}
