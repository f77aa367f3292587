/*
 * Numeric editing control hosted by a DataGridView that edits one simple field of a templated
 * object instance. Init looks up the field's template node and, through that node's ExposeAs
 * attribute, the instance node. It then sets the range and takes the starting value from whichever
 * of those sources exists first. UpdateNode writes the current value back into the instance XML,
 * and on the first write it also creates the exposure on the template and the instance node.
 * Pressing Return commits through UpdateNode, which also sets the valueChanged flag the grid reads
 * through EditingControlValueChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Rave.PropertiesEditor.CustomNodes;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using System.Xml;
using System.Globalization;
namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    [DesignerCategory("code")]
    internal class TemplateNumericEditingControl : NumericUpDown, IDataGridViewEditingControl
    {
        /// <summary>
        /// Name under which the template exposes this field; empty means no exposure was found yet.
        /// </summary>
        private string m_Alias;

        private ISimpleFieldDefinition m_Field;

        /// <summary>
        /// Instance node that holds the overriding value, named by m_Alias under m_ParentNode; null
        /// until it is found or created.
        /// </summary>
        private XmlNode m_FieldNode;

        private ITypedObjectInstance m_Object;

        private XmlNode m_ParentNode;

        private ITemplate m_Template;

        /// <summary>
        /// Template's node for the field, found by the plain field name under m_TemplateParentNode;
        /// its ExposeAs attribute links it to the instance node.
        /// </summary>
        private XmlNode m_TemplateFieldNode;

        private ITypedObjectInstance m_TemplateObject;

        private XmlNode m_TemplateParentNode;

        /// <summary>
        /// Set by UpdateNode and reported to the grid through EditingControlValueChanged.
        /// </summary>
        private bool valueChanged;
        private int m_RowIndex;
        private DataGridView m_DataGridView;
        /// <summary>
        /// The formatted value is the text of the current decimal Value; the setter acts only on
        /// strings and ignores any other type.
        /// </summary>
        public object EditingControlFormattedValue
        {
            get
            {
                return Value.ToString();
            }
            set
            {
                if (value is string)
                {
                    // Only whole-number strings parse here; text such as "1.5" makes int.Parse
                    // throw.
                    Value = int.Parse(value.ToString());
                }
            }
        }


        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }


        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            // Font and alignment follow the cell style, but the background is always white
            // whatever the style's back color.
            TextAlign = ctrlNumericCell.TranslateAlignment(dataGridViewCellStyle.Alignment);
            BackColor = System.Drawing.Color.White;
        }

        public int EditingControlRowIndex { get { return m_RowIndex; } set { m_RowIndex = value; } }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // Claims every key, so the grid does not act on keys while this control edits; Return
            // and Ctrl+C are handled in ProcessCmdKey.
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {

        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public DataGridView EditingControlDataGridView
        {
            get { return m_DataGridView; }
            set { m_DataGridView = value; }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursor; }
        }


        /// <summary>
        /// Must run before UpdateNode, which relies on every field set here; field must be an
        /// ISimpleFieldDefinition because m_Field.Max is read without a null check.
        /// </summary>
        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent,
            XmlNode templateParent, IFieldDefinition field)
        {
            // Eight decimal places with a 0.01 step are applied on every Init, whatever the
            // field's range.
            DecimalPlaces = 8;
            Increment = new decimal(0.01);
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field as ISimpleFieldDefinition;
            m_Alias = string.Empty;
            m_FieldNode = null;

            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(field.Name, m_TemplateParentNode);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }
            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
            }
            // Equal Min and Max mean unbounded: Min = Max = 0 gives a range of -1e28 to 1e28
            // rather than pinning the value to 0. The range is set before Value because
            // NumericUpDown throws when Value falls outside Minimum and Maximum.
            if (m_Field.Max != m_Field.Min)
            {
                Minimum = (decimal)m_Field.Min;
                Maximum = (decimal)m_Field.Max;
            }
            else
            {
                Minimum = -1.0E+28M;
                Maximum = 1.0E+28M;
            }

            // The instance override wins, then the template's value, then the field default, then
            // 0; all are parsed with the invariant culture, so the XML uses '.' as the decimal
            // separator.
            if (m_FieldNode != null)
            {
                Value = decimal.Parse(m_FieldNode.InnerText, CultureInfo.InvariantCulture);
            }
            else if (m_TemplateFieldNode != null)
            {
                Value = decimal.Parse(m_TemplateFieldNode.InnerText, CultureInfo.InvariantCulture);
            }
            else
            {
                if (m_Field.DefaultValue != null)
                {
                    Value = decimal.Parse(m_Field.DefaultValue, CultureInfo.InvariantCulture);
                }
                else
                {
                    Value = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing for a read-only object; otherwise it writes Value into the instance node,
        /// creating that node on the first edit.
        /// </summary>
        public void UpdateNode()
        {
            if (!m_Object.IsReadOnly)
            {
                if (m_FieldNode == null)
                {
                    if (m_Alias == string.Empty)
                    {
                        // The alias is the lower-cased field name, given a growing number suffix
                        // until it is not yet exposed: "Pitch" with "pitch" and "pitch1" taken
                        // gives "pitch2".
                        var exposed = m_Template.GetExposedFieldNames();
                        var TempName = m_Field.Name.ToLower();
                        var Count = 1;
                        while (exposed.Contains(TempName))
                        {
                            TempName = m_Field.Name.ToLower() + Count;
                            ++Count;
                        }
                     
                        m_Alias = TempName;
                    }
                    if (m_TemplateFieldNode == null)
                    {
                        // With no template node, one is created holding the field default, so the
                        // template keeps its own value while the instance overrides it.
                        m_TemplateFieldNode = m_TemplateParentNode.OwnerDocument.CreateElement(m_Field.Name);
                        m_TemplateParentNode.AppendChild(m_TemplateFieldNode);
                        m_TemplateFieldNode.InnerText = m_Field.DefaultValue;
                    }
                    ((XmlElement)m_TemplateFieldNode).SetAttribute("ExposeAs", m_Alias);

                    m_FieldNode = m_ParentNode.OwnerDocument.CreateElement(m_Alias);
                    m_ParentNode.AppendChild(m_FieldNode);
                }
                // Written with the invariant culture to match the parse in Init.
                m_FieldNode.InnerText = Value.ToString(CultureInfo.InvariantCulture);
                // Both objects are marked dirty because the template XML may have gained the
                // ExposeAs attribute or a new node.
                m_Object.MarkAsDirty();
                m_TemplateObject.MarkAsDirty();
                valueChanged = true;
                // Marks the grid's current cell dirty so the edit is committed;
                // EditingControlDataGridView must already be set by the grid.
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }

        /// <summary>
        /// Return commits the value and consumes the key; Ctrl+C copies the shown text when it is
        /// non-empty; every other key goes to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                UpdateNode();
                return true;
            }
            if ((keyData == (Keys.Control | Keys.C)) && (!string.IsNullOrEmpty(Text)))
            {
                Clipboard.SetText(Text);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
