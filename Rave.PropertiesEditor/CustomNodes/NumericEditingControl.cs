/*
 * Hosts a numeric spinner inside a DataGridView cell and binds it to one XML field of an object
 * instance. Init reads the field's limits, units and current value into the spinner. The value
 * comes from the XML node, else the field default, else zero. UpdateNode writes the spinner value
 * back as a child element under the parent node, marks the object dirty and tells the grid the
 * cell changed. Pressing Return triggers that write-back, so Init must run before any key
 * handling, since both paths rely on the stored object, parent node and alias.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using System.Xml;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.UIControls.TreeGridView;

namespace Rave.PropertiesEditor.CustomNodes
{
    [DesignerCategory("code")]
    class NumericEditingControl : NumericEditor, IDataGridViewEditingControl
    {
        /// <summary>
        /// Element name used to find the field node under m_parentNode, or to create it there.
        /// </summary>
        private string m_alias;
        private IFieldDefinitionInstance m_fieldInstance;
        private XmlNode m_fieldNode;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;
        /// <summary>
        /// Set by UpdateNode and read by the grid through EditingControlValueChanged.
        /// </summary>
        private bool m_valueChanged;
        



        #region DataGridViewEditingControl Implementation

        /// <summary>
        /// Reports the spinner value as text; the setter acts only on strings and ignores any other
        /// value type.
        /// </summary>
        public object EditingControlFormattedValue
        {
            get
            {
                return m_numeric.Value.ToString();
            }
            set
            {
                if (value is string)
                {
                    m_numeric.Value = int.Parse((string)value);
                }
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
            // Maps the cell's alignment onto the spinner through the cell class's helper; the
            // background stays white whatever colour the style carries.
            m_numeric.TextAlign = ctrlNumericCell.TranslateAlignment(dataGridViewCellStyle.Alignment);
            this.BackColor = System.Drawing.Color.White;
        }

        private int _rowIndex;
        public int EditingControlRowIndex
        {
            get
            {
                return _rowIndex;
            }
            set
            {
                _rowIndex = value;
            }
        }

        /// <summary>
        /// Returning true for every key makes the grid leave arrows and other navigation keys to
        /// this control while it edits.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {

        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        private DataGridView _dataGridView;
        public DataGridView EditingControlDataGridView
        {
            get { return _dataGridView; }
            set { _dataGridView = value; }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return m_valueChanged;
            }
            set
            {
                m_valueChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursor; }
        }

        #endregion

        #region Public Interface

        internal void Init(IObjectInstance objectInstance, XmlNode parentNode, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {

            // Eight decimal places and a 0.01 step let fractional values be shown and nudged in
            // small amounts.
            m_numeric.DecimalPlaces = 8;
            m_numeric.Increment = .01M;
            m_objectInstance = objectInstance;
            m_parentNode = parentNode;
            m_fieldInstance = fieldInstance;
            m_alias = fieldAlias;
            // Null when the field has no stored element yet; UpdateNode creates it on first write.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            var nfi = m_fieldInstance.AsSimpleField();
            
            if (nfi.Max == nfi.Min) // assume someone forgot to put in min and max values, set to unit min/max
            {
                m_numeric.Minimum = -1.0M;
                m_numeric.Maximum = 1.0M;
            }
            else
            {
                // Example: Min 0 and Max 100 give a 0..100 range before the widening below.
                m_numeric.Minimum = (decimal)nfi.Min;
                m_numeric.Maximum = (decimal)nfi.Max;
            }
            
            decimal value;
            // Parsed with the invariant culture, so a stored "1.5" reads as one and a half
            // whatever the user's locale.
            if (m_fieldNode != null)
                value = Decimal.Parse(m_fieldNode.InnerText, CultureInfo.InvariantCulture);
            else
                value = m_fieldInstance.DefaultValue != null ? decimal.Parse(m_fieldInstance.DefaultValue, CultureInfo.InvariantCulture) : 0M;
            // The range is widened to hold the value, so the stored value is kept as it is.
            m_numeric.Minimum = Math.Min(m_numeric.Minimum, value);
            // Example: a range of -1..1 with a stored 3.5 becomes -1..3.5, so assigning Value
            // stays inside the range.
            m_numeric.Maximum = Math.Max(m_numeric.Maximum, value);
            m_numeric.Value = value;

            m_units.Text = fieldInstance.Units;
            // The units label is hidden when the field has no units text.
            m_units.Visible = !String.IsNullOrEmpty(fieldInstance.Units);
            // Selects all of the text so the first keystroke replaces the whole value.
            m_numeric.Select(0, m_numeric.Text.Length); 
        }

        public void UpdateNode()
        {
            // For read-only objects nothing is written, the object is not marked dirty and the
            // grid is not notified.
            if (!m_objectInstance.IsReadOnly)
            {
                // The node is looked up again here rather than taken from m_fieldNode, so an
                // element that already exists is reused and not duplicated.
                var fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                if (fieldNode == null)
                {
                    // If the node doesn't exist, create it
                    fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                    m_parentNode.AppendChild(fieldNode);
                }
                // Written with the invariant culture, the same culture Init uses to parse it back.
                fieldNode.InnerText = m_numeric.Value.ToString(CultureInfo.InvariantCulture);
                m_objectInstance.MarkAsDirty();
                m_valueChanged = true;
                // Flags the grid's current cell as dirty; this needs EditingControlDataGridView to
                // have been set by the grid.
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }

        #endregion

        /// <summary>
        /// Return writes the value and returns false, so the key is not consumed here and goes on
        /// through normal handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                UpdateNode();
                return false;
            }  
            // Ctrl+C with non-empty text copies the spinner text and consumes the key; with empty
            // text it falls through to the base handling.
            if (!String.IsNullOrEmpty(m_numeric.Text) && keyData == (Keys.Control | Keys.C)) // text editor copy
            {
                Clipboard.SetText(m_numeric.Text);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
